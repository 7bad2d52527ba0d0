using System;
using com.landalio.ISO8583;

namespace isotest.Tests
{
/// <summary>Builds messages for the rule tests.</summary>
public static class Iso
{
    /// <summary>A message with this MTI, its bitmaps and these fields, in the MTI's version.</summary>
    public static Message build(Config conf, string mti, params (int no, string value)[] fields)
    {
        // The first MTI digit picks the field table, as the parser does, but with no fallback for
        // other digits.
        int version = mti[0] - '0';
        Message m = new Message();
        m.putISOField(new ISOField(ISOBits.MTI, mti, version, conf));
        Bitmap b0 = new Bitmap(ISOBits.F0_BITMAP0, new byte[8], version, conf);
        Bitmap b1 = new Bitmap(ISOBits.F1_BITMAP1, new byte[8], version, conf);
        m.putISOField(b0);
        foreach((int no, string value) f in fields)
        {
            m.putISOField(new ISOField(f.no, f.value, version, conf));
            // Any field above 64 puts bitmap 1 into the message and sets bit 1 of bitmap 0.
            if(f.no > 64)
            {
                b0.setBit(1, true);
                m.putISOField(b1);
            }
            // Each bitmap ignores bits outside its range, so every number lands in only one of
            // them.
            b0.setBit(f.no, true);
            b1.setBit(f.no, true);
        }
        return m;
    }

    public static string value(Message m, int no)
    {
        return m.getISOField(no).getStringValue();
    }
}
}
