namespace com.fenbenix.td.model
{
	/// <summary>
	/// Level statuses as the session logic names them (values of LevelStatistic.Statuses): a
	/// Closed level is locked, the level after a first win is opened ForPass (new), and the won
	/// level is Passed (seen, so the next panel entry clears it).
	/// </summary>
	public static class LevelStatuses
	{
		public const int Closed = LevelStatistic.Statuses.Locked;
		public const int ForPass = LevelStatistic.Statuses.New;
		public const int Passed = LevelStatistic.Statuses.Seen;
	}
}
