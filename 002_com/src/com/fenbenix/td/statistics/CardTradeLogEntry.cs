/*
 * Log entry for buying or selling one card. The three-argument constructor picks CardBuy or
 * CardSell from buy and stores the card and the progress. The parameterless constructor keeps the
 * defaults, as XmlSerializer requires.
 */
namespace com.fenbenix.td.statistics
{
	using com.fenbenix.td.model;
	using System.Xml.Serialization;

	public class CardTradeLogEntry : StatLogEntry
	{
		
		public CardTradeLogEntry() { }
		public CardTradeLogEntry( Card targetCard, bool buy, string progress)
		{
			entryType = buy ? StatLogEntryTypes.CardBuy : StatLogEntryTypes.CardSell;
			this.target = targetCard;
			playerProgress = progress;
		}

		[XmlElement(ElementName="target")]
		public Card target = null;

		public override object Clone()
		{
			return new CardTradeLogEntry
			{
				entryType = entryType,
				playerProgress = playerProgress,
				platform = platform,
				kontagentLogParams = kontagentLogParams,
				target = this.target,
			};
		}
	}

}
