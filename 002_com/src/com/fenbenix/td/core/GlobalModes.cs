/*
 * Top-level mode: Menu is 0 and Session is 1.
 */
using UnityEngine;

namespace com.fenbenix.td.core
{
	public enum GlobalModes
	{
		Menu = 0,
		Session
	}
}
