/*
 * Bit flags for log severities, where All, 0x7, is Info, Warning and Error combined.
 */
using System;

namespace com.fenbenix.td.utils
{
	[Flags]
	public enum LogLevels : long
	{
		None 	= 0x0,
		Info 	= 0x1,
		Warning = 0x2,
		Error 	= 0x4,
		All 	= 0x7,
	}
}
