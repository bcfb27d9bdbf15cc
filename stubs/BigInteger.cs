// Stand-in for the outside BigInteger class the licence module (Notes) uses: it hands the arithmetic to System.Numerics.BigInteger.
using System;

/// <summary>
/// An integer of any size with the members Notes calls. Byte arrays are read big-endian and
/// unsigned (a hash is a magnitude), strings in any radix from 2 to 36, and IntValue and
/// LongValue give the low 32 or 64 bits in two's complement.
/// </summary>
public class BigInteger
{
	private System.Numerics.BigInteger value;

	private BigInteger(System.Numerics.BigInteger value)
	{
		this.value = value;
	}

	public BigInteger(long value)
	{
		this.value = value;
	}

	public BigInteger(BigInteger bi)
	{
		value = bi.value;
	}

	/// <summary>
	/// Parses value in the given radix: an optional leading '-', then digits 0-9 and letters
	/// A-Z in either case standing for 10-35. A digit not below the radix throws.
	/// </summary>
	public BigInteger(string value, int radix)
	{
		if (radix < 2 || radix > 36)
			throw new ArgumentOutOfRangeException("radix");

		string s = value.ToUpper();
		bool negative = false;
		int start = 0;
		if (s.Length > 0 && s[0] == '-')
		{
			negative = true;
			start = 1;
		}

		System.Numerics.BigInteger result = System.Numerics.BigInteger.Zero;
		for (int i = start; i < s.Length; i++)
		{
			char c = s[i];
			int digit;
			if (c >= '0' && c <= '9')
				digit = c - '0';
			else if (c >= 'A' && c <= 'Z')
				digit = c - 'A' + 10;
			else
				digit = radix;

			if (digit >= radix)
				throw new ArithmeticException("Invalid string in constructor.");

			result = result * radix + digit;
		}

		this.value = negative ? -result : result;
	}

	/// <summary>
	/// The bytes are the number, most significant byte first, with no sign: { 0xFF } is 255.
	/// </summary>
	public BigInteger(byte[] inData)
	{
		// System.Numerics reads little-endian two's complement: reverse and add a zero sign byte.
		byte[] le = new byte[inData.Length + 1];
		for (int i = 0; i < inData.Length; i++)
			le[i] = inData[inData.Length - 1 - i];
		value = new System.Numerics.BigInteger(le);
	}

	/// <summary>
	/// this to the power exp, modulo n.
	/// </summary>
	public BigInteger modPow(BigInteger exp, BigInteger n)
	{
		return new BigInteger(System.Numerics.BigInteger.ModPow(value, exp.value, n.value));
	}

	/// <summary>
	/// Upper-case hexadecimal without leading zeros ("0" for zero, 255 gives "FF"); a negative
	/// number gets a leading '-' before the hex of its size.
	/// </summary>
	public string ToHexString()
	{
		System.Numerics.BigInteger magnitude = System.Numerics.BigInteger.Abs(value);
		string hex = magnitude.ToString("X").TrimStart('0');
		if (hex.Length == 0)
			hex = "0";
		return value.Sign < 0 ? "-" + hex : hex;
	}

	/// <summary>
	/// The low 32 bits as an int.
	/// </summary>
	public int IntValue()
	{
		return (int)(uint)(value & uint.MaxValue);
	}

	/// <summary>
	/// The low 64 bits as a long.
	/// </summary>
	public long LongValue()
	{
		return (long)(ulong)(value & ulong.MaxValue);
	}

	/// <summary>
	/// Shift right by shiftVal bits; a negative number keeps its sign.
	/// </summary>
	public static BigInteger operator >>(BigInteger bi, int shiftVal)
	{
		return new BigInteger(bi.value >> shiftVal);
	}

	public static BigInteger operator -(BigInteger bi1, BigInteger bi2)
	{
		return new BigInteger(bi1.value - bi2.value);
	}

	public static bool operator ==(BigInteger bi, int n)
	{
		if ((object)bi == null)
			return false;
		return bi.value == n;
	}

	public static bool operator !=(BigInteger bi, int n)
	{
		return !(bi == n);
	}
}
