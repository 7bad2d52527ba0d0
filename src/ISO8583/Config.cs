using System;
using System.IO;

namespace com.landalio.ISO8583
{
/// <summary>
/// Wire settings and the field tables: a type and a max length for every field from -3 to 129, one
/// table per version (0: ISO 8583:1987, 1: 1993, 2: 2003). Types:
/// 0 n, 1 an, 2 LL n, 3 LL an, 4 LLL n, 5 LLL an, 6 b, 7 LL b, 8 LLL b, 9 LL z, 10 LLL z,
/// 11 LLLL an, 12 LLLL b, 13 LLLLL an, 14 LLLLLL b, 15 L n, 16 L an.
/// </summary>
public class Config
{
    /// <summary>
    /// The tables are indexed by field - FIRST, so field -3 sits at 0 and field 129 at 132, which
    /// makes COUNT 133.
    /// </summary>
    private const int FIRST = ISOBits.FH_IDENT;
    private const int COUNT = ISOBits.FF_FOT - FIRST + 1;

    /// <summary>
    /// This is shared by every Config; here it is only stored and printed.
    /// </summary>
    private static string licenseFile = null;

    /// <summary>
    /// All wire settings start off: raw bitmaps, ASCII characters, BCD length prefixes and a 0 pad
    /// on the left.
    /// </summary>
    private bool bitmapFormat = false;
    private bool ebcdic = false;
    private bool binpackedlength = false;
    private bool packedTrack2PaddedRightWithF = false;
    private int[][] types = new int[3][];
    private int[][] maxLengths = new int[3][];

    public Config()
    {
        // Header and footer rows get max length 0, which keeps them out of formatting and parsing
        // until setCustomMaxLength gives them a length.
        types[0] = new int[COUNT];
        maxLengths[0] = new int[COUNT];
        set(0, ISOBits.FH_IDENT, ISOBits.FH_DCP, 1, 0);
        set(0, ISOBits.MTI, ISOBits.MTI, 0, 4);
        set(0, ISOBits.F0_BITMAP0, ISOBits.F1_BITMAP1, 6, 8);
        set(0, 2, 2, 2, 19);
        set(0, 3, 3, 0, 6);
        set(0, 4, 6, 0, 12);
        set(0, 7, 7, 0, 10);
        set(0, 8, 10, 0, 8);
        set(0, 11, 12, 0, 6);
        set(0, 13, 18, 0, 4);
        set(0, 19, 24, 0, 3);
        set(0, 25, 26, 0, 2);
        set(0, 27, 27, 0, 1);
        set(0, 28, 31, 1, 9);
        set(0, 32, 33, 2, 11);
        set(0, 34, 34, 3, 28);
        set(0, 35, 35, 9, 37);
        set(0, 36, 36, 10, 104);
        set(0, 37, 37, 1, 12);
        set(0, 38, 38, 1, 6);
        set(0, 39, 39, 1, 2);
        set(0, 40, 40, 1, 3);
        set(0, 41, 41, 1, 8);
        set(0, 42, 42, 1, 15);
        set(0, 43, 43, 1, 40);
        set(0, 44, 44, 3, 25);
        set(0, 45, 45, 3, 76);
        set(0, 46, 48, 5, 999);
        set(0, 49, 51, 0, 3);
        set(0, 52, 52, 6, 8);
        set(0, 53, 53, 0, 16);
        set(0, 54, 54, 5, 120);
        set(0, 55, 63, 5, 999);
        set(0, 64, 64, 6, 8);
        set(0, 65, 65, 6, 1);
        set(0, 66, 66, 0, 1);
        set(0, 67, 67, 0, 2);
        set(0, 68, 70, 0, 3);
        set(0, 71, 72, 0, 4);
        set(0, 73, 73, 0, 6);
        set(0, 74, 81, 0, 10);
        set(0, 82, 85, 0, 12);
        set(0, 86, 89, 0, 16);
        set(0, 90, 90, 0, 42);
        set(0, 91, 91, 1, 1);
        set(0, 92, 92, 1, 2);
        set(0, 93, 93, 1, 5);
        set(0, 94, 94, 1, 7);
        set(0, 95, 95, 1, 42);
        set(0, 96, 96, 6, 8);
        set(0, 97, 97, 1, 17);
        set(0, 98, 98, 1, 25);
        set(0, 99, 100, 2, 11);
        set(0, 101, 101, 3, 17);
        set(0, 102, 103, 3, 28);
        set(0, 104, 104, 5, 100);
        set(0, 105, 127, 5, 999);
        set(0, 128, 128, 6, 8);
        set(0, ISOBits.FF_FOT, ISOBits.FF_FOT, 1, 0);

        // Version 1 starts as a copy of version 0; only the rows set below differ.
        types[1] = (int[])types[0].Clone();
        maxLengths[1] = (int[])maxLengths[0].Clone();
        set(1, 12, 12, 0, 12);
        set(1, 15, 15, 0, 6);
        set(1, 22, 22, 1, 12);
        set(1, 25, 26, 0, 4);
        set(1, 28, 28, 0, 6);
        set(1, 29, 29, 0, 3);
        set(1, 30, 30, 0, 24);
        set(1, 31, 31, 3, 99);
        set(1, 39, 40, 0, 3);
        set(1, 43, 44, 3, 99);
        set(1, 46, 46, 5, 204);
        set(1, 48, 48, 8, 999);
        set(1, 53, 53, 7, 48);
        set(1, 55, 55, 8, 255);
        set(1, 56, 56, 2, 35);
        set(1, 57, 57, 0, 3);
        set(1, 58, 58, 2, 11);
        set(1, 65, 65, 6, 8);
        set(1, 66, 66, 5, 204);
        set(1, 71, 71, 0, 8);
        set(1, 72, 72, 5, 999);
        set(1, 82, 85, 0, 10);
        set(1, 90, 90, 0, 10);
        set(1, 91, 92, 0, 3);
        set(1, 93, 94, 2, 11);
        set(1, 95, 95, 3, 99);
        set(1, 96, 96, 8, 999);
        set(1, 99, 99, 3, 11);
        set(1, 105, 106, 0, 16);
        set(1, 107, 108, 0, 10);
        set(1, 109, 110, 3, 84);

        // Version 2 is a copy of version 1 taken here, so later setCustom calls on one version
        // never reach another.
        types[2] = (int[])types[1].Clone();
        maxLengths[2] = (int[])maxLengths[1].Clone();
    }

    /// <summary>
    /// from and to are both inclusive. A field outside -3 to 129 or a version outside 0 to 2 throws
    /// IndexOutOfRangeException.
    /// </summary>
    private void set(int version, int from, int to, int type, int maxLength)
    {
        for(int field = from; field <= to; field++)
        {
            types[version][field - FIRST] = type;
            maxLengths[version][field - FIRST] = maxLength;
        }
    }

    /// <summary>true: plain bitmaps go as 16 hex characters; false: as 8 raw bytes.</summary>
    public void setBitmapFormat(bool hex)
    {
        bitmapFormat = hex;
    }

    public void setEbcdic(bool on)
    {
        ebcdic = on;
    }

    /// <summary>true: packed length prefixes are binary numbers; false: BCD.</summary>
    public void setBinpackedlength(bool on)
    {
        binpackedlength = on;
    }

    /// <summary>true: packed track data with an odd digit count gets an F on the right; false: a 0 on the left.</summary>
    public void setPackedTrack2PaddedRightWithF(bool on)
    {
        packedTrack2PaddedRightWithF = on;
    }

    /// <summary>
    /// This changes only the given version. A type outside 0 to 16 is stored, but formatting or
    /// parsing that field then throws.
    /// </summary>
    public void setCustomType(int field, int version, int type)
    {
        types[version][field - FIRST] = type;
    }

    /// <summary>
    /// For header and footer fields, 0 keeps them off the wire and anything above 0 puts them on.
    /// </summary>
    public void setCustomMaxLength(int field, int version, int length)
    {
        maxLengths[version][field - FIRST] = length;
    }

    /// <summary>
    /// This always reads version 0, whatever version a message has.
    /// </summary>
    public int getType(int field)
    {
        return getType(field, 0);
    }

    public int getMaxLength(int field)
    {
        return getMaxLength(field, 0);
    }

    internal int getType(int field, int version)
    {
        return types[version][field - FIRST];
    }

    internal int getMaxLength(int field, int version)
    {
        return maxLengths[version][field - FIRST];
    }

    internal bool isBitmapFormat()
    {
        return bitmapFormat;
    }

    internal bool isEbcdic()
    {
        return ebcdic;
    }

    internal bool isBinpackedlength()
    {
        return binpackedlength;
    }

    internal bool isPackedTrack2PaddedRightWithF()
    {
        return packedTrack2PaddedRightWithF;
    }

    public void printConfig(TextWriter w)
    {
        w.WriteLine("bitmapFormat=" + bitmapFormat);
        w.WriteLine("ebcdic=" + ebcdic);
        w.WriteLine("binpackedlength=" + binpackedlength);
        w.WriteLine("packedTrack2PaddedRightWithF=" + packedTrack2PaddedRightWithF);
        w.WriteLine("licenseFile=" + licenseFile);
        // Rows with max length 0 are skipped, so header and footer show only once they have a
        // length.
        for(int version = 0; version < types.Length; version++)
        {
            for(int field = FIRST; field <= ISOBits.FF_FOT; field++)
            {
                if(getMaxLength(field, version) > 0)
                    w.WriteLine("version=" + version + " field=" + field + " type=" + getType(field, version) + " maxlength=" + getMaxLength(field, version));
            }
        }
    }

    public static void setLicenseFile(string file)
    {
        licenseFile = file;
    }

    public static string getLicenseFile()
    {
        return licenseFile;
    }
}
}
