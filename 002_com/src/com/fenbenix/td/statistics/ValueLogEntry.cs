/*
 * Log entry that carries a single value as text in strValue. Clone copies that value along with
 * the base fields.
 */
namespace com.fenbenix.td.statistics
{
	public class ValueLogEntry : StatLogEntry
	{
		public ValueLogEntry(){}

		public string strValue;

		public override object Clone()
		{
			return new ValueLogEntry
			{
				entryType = entryType,
				playerProgress = playerProgress,
				platform = platform,
				kontagentLogParams = kontagentLogParams,
				strValue = this.strValue
			};
		}
	}
}
