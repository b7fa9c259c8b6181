using System;

public static class DateTimeExtensions
{
	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Whole milliseconds since 1970-01-01 UTC. The callers pass DateTime.UtcNow; a local time is
	/// turned to UTC first.
	/// </summary>
	public static long ToUnixTimeMiliseonds(this DateTime time)
	{
		return (long)(time.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
	}
}
