/*
 * Maps one auto-adding rule from JSON through Newtonsoft property names, with enum-typed Type and
 * OrderType fields and nullable ids that stay null when their keys are absent.
 */
using Get.AutoAddingDishData.Enums;
using Newtonsoft.Json;
using System;

namespace Get.AutoAddingDishData.DTOs
{
	public class AutoAddingDishItem
	{
		[JsonProperty("id")]
		public int Id { get; set; }
		[JsonProperty("addingDishId")]
		public Guid AddingDishId { get; set; }
		[JsonProperty("addingDishSizeId")]
		public Guid? AddingDishSizeId { get; set; }
		[JsonProperty("amount")]
		public decimal Amount { get; set; }
		[JsonProperty("type")]
		public AutoAddingDishTypes Type { get; set; }
		[JsonProperty("orderType")]
		public ForOrderTypeTypes OrderType { get; set; }
		[JsonProperty("scaleId")]
		public Guid? ScaleId { get; set; }
		[JsonProperty("dishId")]
		public Guid? DishId { get; set; }
		[JsonProperty("forEveryDish")]
		public bool? ForEveryDish { get; set; }
		/// <summary>
		/// Unlike the nullable ForEveryDish, a missing inside key leaves Inside false, so absent
		/// and false look the same.
		/// </summary>
		[JsonProperty("inside")]
		public bool Inside { get; set; }
		[JsonProperty("dishSizeId")]
		public Guid? DishSizeId { get; set; }
	}
}
