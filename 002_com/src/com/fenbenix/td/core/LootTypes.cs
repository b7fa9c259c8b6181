/*
 * Two loot sources with fixed values: LootGame is 0 and Booster is 1.
 */
namespace com.fenbenix.td.core
{
	public enum LootTypes
	{
		LootGame = 0,
		Booster = 1
	}
}
