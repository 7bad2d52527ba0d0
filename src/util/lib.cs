using System;
using System.Text;

namespace com.landalio.util
{
/// <summary>
/// Conversions between strings, numbers and bytes. Strings map one char to one byte (ISO-8859-1).
/// </summary>
public class lib
{
    public static byte[] getBytes(string s)
    {
        return Encoding.Latin1.GetBytes(s);
    }

    public static byte[] toBytes(string s)
    {
        return getBytes(s);
    }

    /// <summary>Two bytes, big-endian.</summary>
    public static byte[] toBytes(short s)
    {
        return new byte[]{(byte)(s >> 8), (byte)s};
    }

    public static string toString(byte[] b)
    {
        return Encoding.Latin1.GetString(b);
    }

    public static char[] getChars(byte[] b)
    {
        return toString(b).ToCharArray();
    }

    public static int toInt(string s)
    {
        return int.Parse(s);
    }

    /// <summary>The first two bytes, big-endian.</summary>
    public static short parseShort(byte[] b)
    {
        return (short)((b[0] << 8) | b[1]);
    }
}
}
