using System;
using System.Diagnostics;

namespace com.fenbenix.td.utils.system
{
	/// <summary>
	/// Device memory figures for the debug labels. GetMemoryInfo refreshes sysInfo; the figures are
	/// whole megabytes.
	/// </summary>
	public class SysUtilsProxy
	{
		private static SysUtilsProxy _instance;
		public static SysUtilsProxy Instance
		{
			get
			{
				if (_instance == null)
					_instance = new SysUtilsProxy();
				return _instance;
			}
		}

		/// <summary>
		/// The last figures read; empty strings until GetMemoryInfo is first called.
		/// </summary>
		public TDSysInfo sysInfo;

		/// <summary>
		/// Reads the memory used by the process and the memory available to it into Instance.sysInfo.
		/// </summary>
		public static void GetMemoryInfo()
		{
			const long MB = 1024 * 1024;
			long used;
			using (Process process = Process.GetCurrentProcess())
			{
				used = process.WorkingSet64;
			}
			long total = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

			TDSysInfo info;
			info.memUsed = (used / MB).ToString();
			info.memTotal = (total / MB).ToString();
			info.memFree = (Math.Max(0, total - used) / MB).ToString();
			Instance.sysInfo = info;
		}
	}
}
