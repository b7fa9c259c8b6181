using System;

/// <summary>
/// The masks of SecureInt32 and SecureFloat.
/// </summary>
internal static class SecureRandom
{
	private static readonly Random _random = new Random();

	public static int NextMask()
	{
		lock (_random)
		{
			return _random.Next(int.MinValue, int.MaxValue);
		}
	}
}
