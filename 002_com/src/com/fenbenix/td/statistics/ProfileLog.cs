/*
 * Holds session entries and card-trade entries, serialized as XML arrays of item elements. Clone
 * builds the new lists through CloneUtils.CloneList.
 */
namespace com.fenbenix.td.statistics
{
	using System;
	using System.Xml.Serialization;
	using System.Collections.Generic;

	public class ProfileLog : ICloneable
	{
		[XmlArray("session"), XmlArrayItem("item")]
		public List<SessionLogEntry> session;

		[XmlArray("cards"), XmlArrayItem("item")]
		public List<CardTradeLogEntry> cards;

		public ProfileLog(){}

		#region ICloneable Members

		public object Clone()
		{
			return new ProfileLog
			{
				session = CloneUtils.CloneList<SessionLogEntry>(this.session),
				cards = CloneUtils.CloneList<CardTradeLogEntry>(this.cards),
			};
		}

		#endregion
	}
}
