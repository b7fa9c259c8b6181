namespace com.fenbenix.td.core
{
	/// <summary>
	/// Steps of the daily bonus panel: FirstStep shows the days with today's card, SecondStep
	/// marks today's card as claimed and highlights the next day.
	/// </summary>
	public enum DailyBonusStates
	{
		FirstStep = 0,
		SecondStep = 1
	}
}
