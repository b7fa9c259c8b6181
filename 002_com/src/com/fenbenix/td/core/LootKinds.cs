/*
 * None is -1, so Light through XXLarge keep the values 0 to 4.
 */
using System;

namespace com.fenbenix.td.core
{
	[Serializable]
	public enum LootKinds
	{
		None = -1,
		Light = 0,
		Medium = 1,
		Large = 2,
		XLarge = 3,
		XXLarge = 4
	}
}
