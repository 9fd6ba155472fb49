/*
 * Maps the camelCase companyId and companyName JSON keys; CompanyId stays null when absent.
 */
using Newtonsoft.Json;
using System;

namespace Get.AutoAddingDishData.DTOs
{
	public class Registration
	{
		[JsonProperty("companyId")]
		public Guid? CompanyId { get; set; }
		[JsonProperty("companyName")]
		public string CompanyName { get; set; }
	}
}
