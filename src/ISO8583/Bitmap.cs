using System;
using com.landalio.util;

namespace com.landalio.ISO8583
{
/// <summary>
/// A bitmap field of 8 bytes: field 0 holds bits 1 to 64, field 1 bits 65 to 128. The first bit is
/// the high bit of the first byte.
/// </summary>
public class Bitmap : ISOField
{
    public Bitmap(int no, Config conf) : base(no, new byte[8], 0, conf)
    {
    }

    public Bitmap(int no, byte[] bits, int version, Config conf) : base(no, bits, version, conf)
    {
    }

    /// <summary>A bit outside this bitmap's range changes nothing.</summary>
    public void setBit(int bit, bool on)
    {
        int i = bit - 1 - no * 64;
        if(i < 0 || i >= 64)
            return;
        if(on)
            value[i / 8] |= (byte)(0x80 >> (i % 8));
        else
            value[i / 8] &= (byte)~(0x80 >> (i % 8));
    }

    /// <summary>A bit outside this bitmap's range reads false.</summary>
    public bool getBit(int bit)
    {
        int i = bit - 1 - no * 64;
        return i >= 0 && i < 64 && (value[i / 8] & (0x80 >> (i % 8))) != 0;
    }

    /// <summary>16 upper-case hex digits.</summary>
    public override string getStringValue()
    {
        return Hex.toString(value);
    }
}
}
