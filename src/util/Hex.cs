using System;

namespace com.landalio.util
{
public class Hex
{
    public static byte[] fromString(string hex)
    {
        return Convert.FromHexString(hex);
    }

    /// <summary>Upper-case hex digits, two a byte.</summary>
    public static string toString(byte[] b)
    {
        return Convert.ToHexString(b);
    }
}
}
