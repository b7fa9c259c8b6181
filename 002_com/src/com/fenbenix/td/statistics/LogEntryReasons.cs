namespace com.fenbenix.td.statistics
{
	/// <summary>
	/// Причины изменения золота
	/// </summary>
	public enum LogEntryReasons
	{
		CardBuy,
		CardSell,
		CardEvol,
		CardFuse,
		/// <summary>
		/// Gold-change reasons; StatLogEntryTypes repeats them with Gold and Silver prefixes.
		/// </summary>
		CardGet,	// для основного режима это получение открываемой карты из случайных. В остальных режимах - получение карты
		LevelWin,
		LevelUp,
		TalentBuy,
		ChanceBuy,
		Tutorial,
		Cheat
	}
}
