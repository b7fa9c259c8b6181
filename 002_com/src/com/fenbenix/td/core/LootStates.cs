namespace com.fenbenix.td.core
{
	public enum LootStates
	{
		/// <summary>
		/// Values are explicit, so they can be stored or compared as integers in this order.
		/// </summary>
		BeforeMix = 0,
		Mix = 1,
		AfterMix = 2,
		Opened = 3,
		Bought1 = 4,
		Bought2 = 5,
		Bought3 = 6,
		/// <summary>
		/// Every pick that can be bought has been used.
		/// </summary>
		Remaining = 7

	}
}
