/*
 * Values start at 1, so the default 0 matches no member.
 */
namespace Get.AutoAddingDishData.Enums
{
	public enum AutoAddingDishTypes
	{
		ForOrder = 1,
		ForDish = 2,
		ForScale = 3,
	}

}
