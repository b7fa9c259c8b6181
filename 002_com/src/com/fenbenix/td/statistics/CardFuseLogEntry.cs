/*
 * Log entry for a card fusion, typed CardFuse by its constructor and holding the target card and
 * the source cards. Clone shares the target and passes the sources through CloneUtils.CloneArray.
 */
namespace com.fenbenix.td.statistics
{
	using com.fenbenix.td.model;

	public class CardFuseLogEntry : StatLogEntry
	{
		public CardFuseLogEntry()
		{
			entryType = StatLogEntryTypes.CardFuse;
		}

		public Card targetCard = null;
		public Card[] sourceCards = null;

		public override object Clone()
		{
			return new CardFuseLogEntry
			{
				entryType = entryType,
				playerProgress = playerProgress,
				platform = platform,
				kontagentLogParams = kontagentLogParams,
				targetCard = targetCard,
				sourceCards = CloneUtils.CloneArray<Card>(sourceCards),
			};
		}
	}
}
