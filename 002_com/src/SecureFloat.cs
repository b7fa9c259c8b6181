using System;

/// <summary>
/// A float kept in memory as its bits masked with a random value of its own, so the plain number
/// cannot be found or changed by a memory scanner. Value gives the same float back, bit for bit.
/// A default (unset) SecureFloat reads as 0.
/// </summary>
public struct SecureFloat
{
	private int _mask;
	private int _masked;

	public SecureFloat(float value)
	{
		_mask = SecureRandom.NextMask();
		_masked = BitConverter.SingleToInt32Bits(value) ^ _mask;
	}

	public static SecureFloat Zero { get { return new SecureFloat(0f); } }

	/// <summary>
	/// Setting takes a new mask.
	/// </summary>
	public float Value
	{
		get { return BitConverter.Int32BitsToSingle(_masked ^ _mask); }
		set
		{
			_mask = SecureRandom.NextMask();
			_masked = BitConverter.SingleToInt32Bits(value) ^ _mask;
		}
	}

	/// <summary>
	/// Two values are equal when their floats are, whatever their masks.
	/// </summary>
	public override bool Equals(object obj)
	{
		return obj is SecureFloat && ((SecureFloat)obj).Value.Equals(Value);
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
