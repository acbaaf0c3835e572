/*
 * Offers helpers that test, set or clear one bit of each integer width, plus four mutable wrappers
 * over byte, ushort, uint and ulong that keep their number in Value. Each wrapper passes its bit
 * calls to the matching helper and writes the result back. Bit 0 is the least significant bit. The
 * wrappers compare equal across widths when their numbers match, and they convert implicitly to
 * and from raw numbers.
 */
using System;

namespace BradaVan;

/// <summary>
/// Helpers for bits
/// </summary>
public static class BinaryHelper
{
	/// <summary>
	/// The byte is promoted to int before the shift, so bit indexes 8 to 31 only find zeros and
	/// return false; for example, IsBitSet(0b0100, 2) shifts to 1 and returns true.
	/// </summary>
	public static bool IsBitSet(byte value, int bit) => ((value >> bit) & 1) == 1;

	/// <summary>
	/// The mask is an int and the result is cast back to byte, so setting bit 9 builds 512 and
	/// truncates it away, leaving the value unchanged; SetBit(0b0001, 3) gives 0b1001.
	/// </summary>
	public static byte SetBit(byte value, int bit) => (byte)(value | (1 << bit));

	/// <summary>
	/// ~(1 &lt;&lt; bit) keeps every bit except the target one; ClearBit(0b1011, 1) gives 0b1001.
	/// </summary>
	public static byte ClearBit(byte value, int bit) => (byte)(value & ~(1 << bit));

	public static bool IsBitSet(ushort value, int bit) => ((value >> bit) & 1) == 1;

	public static ushort SetBit(ushort value, int bit) => (ushort)(value | (1 << bit));

	public static ushort ClearBit(ushort value, int bit) => (ushort)(value & ~(1 << bit));

	/// <summary>
	/// For int and uint the language takes the shift count modulo 32, so bit 33 acts on bit 1. The
	/// shift keeps the sign, so IsBitSet(-1, 31) is true.
	/// </summary>
	public static bool IsBitSet(int value, int bit) => ((value >> bit) & 1) == 1;

	public static int SetBit(int value, int bit) => value | (1 << bit);

	public static int ClearBit(int value, int bit) => value & ~(1 << bit);

	public static bool IsBitSet(uint value, int bit) => ((value >> bit) & 1) == 1;

	public static uint SetBit(uint value, int bit) => value | (1u << bit);

	public static uint ClearBit(uint value, int bit) => value & ~(1u << bit);

	public static bool IsBitSet(long value, int bit) => ((value >> bit) & 1) == 1;

	/// <summary>
	/// The 1L literal keeps the mask 64 bits wide, so indexes 32 to 63 reach the upper half; a
	/// plain int 1 would wrap the count modulo 32.
	/// </summary>
	public static long SetBit(long value, int bit) => value | (1L << bit);

	public static long ClearBit(long value, int bit) => value & ~(1L << bit);

	public static bool IsBitSet(ulong value, int bit) => ((value >> bit) & 1) == 1;

	public static ulong SetBit(ulong value, int bit) => value | (1ul << bit);

	public static ulong ClearBit(ulong value, int bit) => value & ~(1ul << bit);
}

public class Bitset8 : IBitset<byte>
{
	public byte Value { get; set; }

	/// <summary>
	/// Size counts the bytes in Value: 1 here, and 2, 4 and 8 in the wider sets.
	/// </summary>
	public int Size => 1;

	public Bitset8() : this(0) { }

	public Bitset8(byte value) {
		this.Value = value;
	}

	public bool IsBitSet(int bit) => BinaryHelper.IsBitSet(Value, bit);

	/// <summary>
	/// The helper returns a new number rather than changing its argument, so the result must be
	/// stored back into Value.
	/// </summary>
	public void SetBit(int bit) => Value = BinaryHelper.SetBit(Value, bit);

	public void ClearBit(int bit) => Value = BinaryHelper.ClearBit(Value, bit);

	public override string ToString() => Value.ToString();

	public string ToString(IFormatProvider format) => Value.ToString(format);


	/// <summary>
	/// Equality compares numbers across all four widths, so Bitset8(255) equals Bitset16(255) but
	/// not Bitset16(511); null, raw numbers and any other type give false.
	/// </summary>
	public override bool Equals(object? obj) {
		switch(obj) {
			case Bitset8 bs8:
				return this.Value == bs8.Value;
			case Bitset16 bs16:
				return this.Value == bs16.Value;
			case Bitset32 bs32:
				return this.Value == bs32.Value;
			case Bitset64 bs64:
				return this.Value == bs64.Value;
			default:
				return false;
		}
	}

	public override int GetHashCode() => Value.GetHashCode();


	public static implicit operator uint(Bitset8 bitset) => bitset.Value;

	/// <summary>
	/// Each conversion from a raw number builds a new instance, so assigning a number never changes
	/// a set that already exists.
	/// </summary>
	public static implicit operator Bitset8(byte value) => new Bitset8(value);
}

public class Bitset16 : IBitset<ushort>
{
	public ushort Value { get; set; }

	public int Size => 2;

	public Bitset16() : this(0) { }

	public Bitset16(ushort value) {
		this.Value = value;
	}

	public bool IsBitSet(int bit) => BinaryHelper.IsBitSet(Value, bit);

	public void SetBit(int bit) => this.Value = BinaryHelper.SetBit(Value, bit);

	public void ClearBit(int bit) => this.Value = BinaryHelper.ClearBit(Value, bit);

	public override string ToString() => Value.ToString();

	public string ToString(IFormatProvider format) => Value.ToString(format);


	/// <summary>
	/// Uses the same cross-width rule as Bitset8, so a Bitset16 above 255 can never equal a
	/// Bitset8.
	/// </summary>
	public override bool Equals(object? obj) {
		switch(obj) {
			case Bitset8 bs8:
				return this.Value == bs8.Value;
			case Bitset16 bs16:
				return this.Value == bs16.Value;
			case Bitset32 bs32:
				return this.Value == bs32.Value;
			case Bitset64 bs64:
				return this.Value == bs64.Value;
			default:
				return false;
		}
	}

	public override int GetHashCode() => Value.GetHashCode();


	public static implicit operator ushort(Bitset16 bitset) => bitset.Value;

	public static implicit operator Bitset16(ushort value) => new Bitset16(value);
}

public class Bitset32 : IBitset<uint>
{
	public uint Value { get; set; }

	public int Size => 4;

	public Bitset32() : this(0) { }

	public Bitset32(uint value) {
		this.Value = value;
	}

	public bool IsBitSet(int bit) => BinaryHelper.IsBitSet(Value, bit);

	public void SetBit(int bit) => Value = BinaryHelper.SetBit(Value, bit);

	public void ClearBit(int bit) => Value = BinaryHelper.ClearBit(Value, bit);

	public override string ToString() => Value.ToString();

	public string ToString(IFormatProvider format) => Value.ToString(format);


	public override bool Equals(object? obj) {
		switch(obj) {
			case Bitset8 bs8:
				return this.Value == bs8.Value;
			case Bitset16 bs16:
				return this.Value == bs16.Value;
			case Bitset32 bs32:
				return this.Value == bs32.Value;
			case Bitset64 bs64:
				return this.Value == bs64.Value;
			default:
				return false;
		}
	}

	public override int GetHashCode() => Value.GetHashCode();


	public static implicit operator uint(Bitset32 bitset) => bitset.Value;

	public static implicit operator Bitset32(uint value) => new Bitset32(value);
}

public class Bitset64 : IBitset<ulong>
{
	public ulong Value { get; set; }

	public int Size => 8;

	public Bitset64() : this(0) { }

	public Bitset64(ulong value) {
		this.Value = value;
	}

	public bool IsBitSet(int bit) => BinaryHelper.IsBitSet(Value, bit);

	public void SetBit(int bit) => Value = BinaryHelper.SetBit(Value, bit);

	public void ClearBit(int bit) => Value = BinaryHelper.ClearBit(Value, bit);

	public override string ToString() => Value.ToString();

	public string ToString(IFormatProvider format) => Value.ToString(format);


	/// <summary>
	/// Bitset64 applies the same numeric comparison, with the narrower values widened to ulong
	/// before the == test.
	/// </summary>
	public override bool Equals(object? obj) {
		switch(obj) {
			case Bitset8 bs8:
				return this.Value == bs8.Value;
			case Bitset16 bs16:
				return this.Value == bs16.Value;
			case Bitset32 bs32:
				return this.Value == bs32.Value;
			case Bitset64 bs64:
				return this.Value == bs64.Value;
			default:
				return false;
		}
	}

	public override int GetHashCode() => Value.GetHashCode();


	public static implicit operator ulong(Bitset64 bitset) => bitset.Value;

	public static implicit operator Bitset64(ulong value) => new Bitset64(value);
}
