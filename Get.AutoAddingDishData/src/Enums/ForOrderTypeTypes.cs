/*
 * Numbered from 1, so the default value 0 names no member.
 */
namespace Get.AutoAddingDishData.Enums
{
	public enum ForOrderTypeTypes
	{
		ForAll = 1,
		ForSelfService = 2,
		ForCommon = 3,
	}
}
