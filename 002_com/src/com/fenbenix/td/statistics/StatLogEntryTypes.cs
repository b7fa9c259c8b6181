/*
 * Statistics event kinds with implicit values from DownloadGame = 0 to PWGoldCardBuy = 36.
 */
namespace com.fenbenix.td.statistics
{
	public enum StatLogEntryTypes
	{
		DownloadGame,
		PanelEntered,
		NameChosen,
		CompleteFirstMission,
		FailedFirstMission,
		ClickPlay,
		Session,
		CardBuy,
		CardEvol,
		CardFuse,
		CardSell,
		CardGet,		
		TalentBuy,
		LevelUp,
		/// <summary>
		/// The Gold and Silver groups each repeat the eleven LogEntryReasons names in the same
		/// order, so GoldCardBuy is 14 and SilverCardBuy is 25.
		/// </summary>
		GoldCardBuy,
		GoldCardSell,
		GoldCardEvol,
		GoldCardFuse,
		GoldCardGet,
		GoldLevelWin,
		GoldLevelUp,
		GoldTalentBuy,
		GoldChanceBuy,
		GoldTutorial,
		GoldCheat,
		SilverCardBuy,
		SilverCardSell,
		SilverCardEvol,
		SilverCardFuse,
		SilverCardGet,
		SilverLevelWin,
		SilverLevelUp,
		SilverTalentBuy,
		SilverChanceBuy,
		SilverTutorial,
		SilverCheat,
		PWGoldCardBuy
	}
}
