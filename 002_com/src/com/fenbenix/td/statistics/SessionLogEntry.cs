/*
 * Log entry for one played level, typed Session by its constructor. It holds the level key, mode,
 * final state, a result parameter, the duration in whole seconds, and per-card usage arrays,
 * serialized as XML attributes and arrays.
 */
namespace com.fenbenix.td.statistics
{
	using com.fenbenix.td.model;
	using com.fenbenix.td.core;
	using System.Xml.Serialization;

	public class SessionLogEntry : StatLogEntry
	{
		public SessionLogEntry() : base()
		{
			entryType = StatLogEntryTypes.Session;
		}

		[XmlAttribute("key")]
		public string levelKey;
		[XmlAttribute("mode")]
		public GameModes mode;
		[XmlAttribute("result")]
		public GameStates result;
		/// <summary>
		/// StatisticsManager sets this to the profile's win or loss count for the level when the
		/// level ends in a win or loss in a non-random mode.
		/// </summary>
		[XmlAttribute("param")]
		public int resultParam;
		[XmlAttribute("duration")]
		public int duration;
		[XmlArray("magic"), XmlArrayItem("item")]
		public ObjectUsage<Card>[] magic;
		[XmlArray("towers"), XmlArrayItem("item")]
		public TowerUsage[] towers;

		/// <summary>
		/// Shares kontagentLogParams and passes both usage arrays through CloneUtils.CloneArray.
		/// </summary>
		public override object Clone()
		{
			return new SessionLogEntry
			{
				entryType = entryType,
				playerProgress = playerProgress,
				platform = platform,
				kontagentLogParams = kontagentLogParams,
				levelKey = this.levelKey,
				mode = this.mode,
				result = this.result,
				resultParam = this.resultParam,
				duration = this.duration,
				magic = CloneUtils.CloneArray<ObjectUsage<Card>>(this.magic),
				towers = CloneUtils.CloneArray<TowerUsage>(this.towers),
			};
		}
	}
}
