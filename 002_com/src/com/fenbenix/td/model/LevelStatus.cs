namespace com.fenbenix.td.model
{
	/// <summary>
	/// Level statuses as the map and console name them (values of LevelStatistic.Statuses):
	/// Open is a level opened for play, Victory a level just won and not yet cleared.
	/// </summary>
	public static class LevelStatus
	{
		public const int Locked = LevelStatistic.Statuses.Locked;
		public const int Open = LevelStatistic.Statuses.New;
		public const int Victory = LevelStatistic.Statuses.Seen;
	}
}
