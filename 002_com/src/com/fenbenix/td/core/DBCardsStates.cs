namespace com.fenbenix.td.core
{
	/// <summary>
	/// State of one day's card on the daily bonus panel. None is the state before the panel is
	/// built; days before today are Checked, today is Today, later days Unchecked.
	/// </summary>
	public enum DBCardsStates
	{
		None = 0,
		Unchecked = 1,
		Checked = 2,
		Today = 3
	}
}
