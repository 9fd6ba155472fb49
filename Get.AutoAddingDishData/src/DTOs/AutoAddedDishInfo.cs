/*
 * Holds one auto-added dish: its id, amount, optional size id and item amount.
 */
using System;

namespace Get.AutoAddingDishData.DTOs
{
	public class AutoAddedDishInfo
	{
		public Guid AutoAddDishId { get; set; }
		public decimal AutoAddDishAmount { get; set; }
		public Guid? AutoAddDishSizeId { get; set; }
		public decimal AmountItem { get; set; }
	}
}
