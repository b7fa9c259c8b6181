/*
 * Game modes numbered from Normal = 0 up to RandomHard = 6.
 */
using UnityEngine;

namespace com.fenbenix.td.core
{
	public enum GameModes
	{
		Normal = 0,
		Hard,
		Survival,
		TimeManagement,
		RandomEasy,
		RandomMedium,
		RandomHard
	}
}
