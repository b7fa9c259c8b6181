/*
 * Plain struct holding used, free and total memory figures as strings.
 */
namespace com.fenbenix.td.utils.system
{
	public struct TDSysInfo
	{
		public string memUsed;
		public string memFree;
		public string memTotal;
		
	}
}
