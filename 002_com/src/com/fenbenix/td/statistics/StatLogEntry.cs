/*
 * Base log entry: its type, the player's progress text (empty by default), the platform
 * (WebPlayerDebug until set) and the attached analytics rows. Subclasses override Clone so their
 * own fields are copied too.
 */
namespace com.fenbenix.td.statistics
{
	using System;
	using JsonFx.Json;
	using UnityEngine;

	public class StatLogEntry : ICloneable
	{
		public StatLogEntry() : base() { }

		public StatLogEntryTypes entryType;
		public string playerProgress = String.Empty;

		public Platform platform = Platform.WebPlayerDebug;
		public KontagentLogParam[] kontagentLogParams = null;

		public virtual object Clone()
		{
			return new StatLogEntry
			{
				entryType = entryType,
				playerProgress = playerProgress,
				platform = platform,
				kontagentLogParams = kontagentLogParams,
			};
		}
	}
}
