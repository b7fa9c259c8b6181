using System;

/// <summary>
/// An int kept in memory masked with a random value of its own, so the plain number cannot be
/// found or changed by a memory scanner. Value gives the number back exactly. A default
/// (unset) SecureInt32 reads as 0.
/// </summary>
public struct SecureInt32
{
	private int _mask;
	private int _masked;

	public SecureInt32(int value)
	{
		_mask = SecureRandom.NextMask();
		_masked = value ^ _mask;
	}

	public static SecureInt32 Zero { get { return new SecureInt32(0); } }
	public static SecureInt32 One { get { return new SecureInt32(1); } }

	/// <summary>
	/// Setting takes a new mask.
	/// </summary>
	public int Value
	{
		get { return _masked ^ _mask; }
		set
		{
			_mask = SecureRandom.NextMask();
			_masked = value ^ _mask;
		}
	}

	/// <summary>
	/// Two values are equal when their numbers are, whatever their masks.
	/// </summary>
	public override bool Equals(object obj)
	{
		return obj is SecureInt32 && ((SecureInt32)obj).Value == Value;
	}

	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}

	public override string ToString()
	{
		return Value.ToString();
	}
}
