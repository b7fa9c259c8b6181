/*
 * Log entry for a card evolution, typed CardEvol by its constructor and holding both cards. Clone
 * copies every field by reference.
 */
namespace com.fenbenix.td.statistics
{
	using com.fenbenix.td.model;

	public class CardEvolLogEntry : StatLogEntry
	{

		public CardEvolLogEntry()
		{
			entryType = StatLogEntryTypes.CardEvol;
		}

		public Card card1 = null;
		public Card card2 = null;

		public override object Clone()
		{
			return new CardEvolLogEntry
			{
				entryType = entryType,
				playerProgress = playerProgress,
				platform = platform,
				kontagentLogParams = kontagentLogParams,
				card1 = card1,
				card2 = card2,
			};
		}
	}
}
