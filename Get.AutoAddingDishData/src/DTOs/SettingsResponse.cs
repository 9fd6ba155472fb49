/*
 * Maps a settings record from snake_case JSON keys, keeping raw_data as an unparsed string in
 * RawData.
 */
using Newtonsoft.Json;

namespace Get.AutoAddingDishData.DTOs
{
	public class SettingsResponse
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("org")]
		public string OrgId { get; set; }

		[JsonProperty("data_type")]
		public string DataType { get; set; }

		[JsonProperty("raw_data")]
		public string RawData { get; set; }
	}
}
