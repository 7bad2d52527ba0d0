using System;

namespace com.landalio.util
{
/// <summary>
/// A growing byte string.
/// </summary>
public class BinaryString
{
    private byte[] data;

    public BinaryString()
    {
        data = new byte[0];
    }

    public BinaryString(byte[] b)
    {
        // The input is cloned, so later changes to the caller's array do not reach it.
        data = (byte[])b.Clone();
    }

    public void append(byte[] b)
    {
        // Each append copies the whole string, so the cost grows with its length.
        data = join(data, b);
    }

    public void prepend(byte[] b)
    {
        data = join(b, data);
    }

    public int length()
    {
        return data.Length;
    }

    /// <summary>The bytes from start to the end, as a new BinaryString.</summary>
    public BinaryString substring(int start)
    {
        return new BinaryString(data[start..]);
    }

    public byte[] getData()
    {
        // This returns the internal array, not a copy.
        return data;
    }

    private static byte[] join(byte[] a, byte[] b)
    {
        byte[] r = new byte[a.Length + b.Length];
        Array.Copy(a, r, a.Length);
        Array.Copy(b, 0, r, a.Length, b.Length);
        return r;
    }
}
}
