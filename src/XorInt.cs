/*
 * Stores an int XORed with a random per-instance key. value applies the same XOR on write and on
 * read, which restores the number: with key 5, value 3 is stored as 6, and 6^5 gives 3.
 */
using UnityEngine;
using System;

[System.Serializable]
public class XorInt : IComparable<XorInt> 
{
	private int key;
	public XorInt () : this(0) {}
	public XorInt (int value)
	{
		GenerateKey();
		rawValue = Xor(value);
	}

	private void GenerateKey ()
	{
		byte[] data = new byte[4];
		// A new System.Random fills four bytes per instance, and they become the key.
		new System.Random().NextBytes(data) ;
		key = BitConverter.ToInt32(data, 0);
	}

	public int rawValue { get ; private set; }
	public int value {
		get { return Xor (rawValue); }
		set { rawValue = Xor (value); }
	}

	private int Xor (int x)
	{
		return x ^ key;
	}

	public override string ToString ()
	{
		return value.ToString();
	}
	public string ToString(string format)
	{
		return value.ToString(format);
	}
	public string ToString(IFormatProvider provider)
	{
		return value.ToString(provider);
	}
	public string ToString(string format, IFormatProvider provider)
	{
		return value.ToString(format, provider);
	}

	public int Compare(XorInt a, XorInt b)
	{
		if( a.value > b.value ) { return 1; }
		if( a.value < b.value ) { return -1; }
		return 0;
	}

	public int CompareTo(XorInt a)
	{
		return Compare(this, a);
	}

	public static implicit operator int (XorInt xor)
	{
		// A null XorInt converts to 0.
		if(xor == null) { return 0; }
		return xor.value;
	}

	public static implicit operator XorInt (int val)
	{	
		return new XorInt(val);
	}

	public static XorInt operator ++ (XorInt val)
	{
		// Builds a new instance with a fresh key rather than changing the operand's stored value.
		val = (XorInt)((int)val+1);
		return val;
	}

	public static XorInt operator -- (XorInt val)
	{
		val = (XorInt)((int)val-1);
		return val;
	}

}
