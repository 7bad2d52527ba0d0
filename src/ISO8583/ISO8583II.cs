using System;
using System.Globalization;
using System.IO;
using com.landalio.util;

namespace com.landalio.ISO8583
{
/// <summary>
/// Formats messages to bytes and parses them back, plain (characters) or packed (BCD), by the field
/// tables of a Config. Fields go by number: header fields -3 and -2 (plain only, when version 0 of
/// the Config gives them a max length), the MTI, bitmap 0, bitmap 1 when bit 1 is set, the fields
/// whose bits are set, footer 129 (plain only, like the header). A parser reads one message and
/// leaves the rest of the stream unread.
/// </summary>
public class ISO8583II
{
    // For each field type 0 to 16: the digits of its length prefix (0: fixed length) and its content.
    private static readonly int[] PREFIX = {0, 0, 2, 2, 3, 3, 0, 2, 3, 2, 3, 4, 4, 5, 6, 1, 1};
    private const int N = 0, AN = 1, B = 2, Z = 3;
    private static readonly int[] CONTENT = {N, AN, N, AN, N, AN, B, B, B, Z, Z, AN, B, AN, B, N, AN};

    private readonly Config conf;
    private BinaryWriter output = null;
    private int debuglevel = 0;

    /// <summary>The Config is kept, so settings made on it later count.</summary>
    public ISO8583II(Config conf)
    {
        this.conf = conf;
    }

    /// <summary>Where the debug lines go; null: nowhere.</summary>
    public void setOutput(BinaryWriter output)
    {
        this.output = output;
    }

    /// <summary>0: no debug lines; 1 and up: a line a message; 3 and up: also a line a field.</summary>
    public void setDebuglevel(int level)
    {
        debuglevel = level;
    }

    public int getDebuglevel()
    {
        return debuglevel;
    }

    public byte[] formatPlain(Message m)
    {
        return format(m, false);
    }

    public Message parsePlain(Stream s)
    {
        return parse(new Reader(s), false);
    }

    /// <summary>The plain message behind its length in 2 bytes, big-endian.</summary>
    public byte[] formatLLPlain(Message m)
    {
        BinaryString bs = new BinaryString(formatPlain(m));
        bs.prepend(lib.toBytes((short)bs.length()));
        return bs.getData();
    }

    public Message parseLLPlain(Stream s)
    {
        Reader r = new Reader(s);
        int len = lib.parseShort(r.read(2, "the frame length")) & 0xFFFF;
        return parsePlain(new MemoryStream(r.read(len, "the frame")));
    }

    /// <summary>The plain message behind its length in 4 decimal digits.</summary>
    public byte[] formatLLLLPlain(Message m)
    {
        BinaryString bs = new BinaryString(formatPlain(m));
        bs.prepend(text(lib.getBytes(bs.length().ToString("D4"))));
        return bs.getData();
    }

    public Message parseLLLLPlain(Stream s)
    {
        Reader r = new Reader(s);
        int len = number(lib.toString(ascii(r.read(4, "the frame length"))), "the frame length");
        return parsePlain(new MemoryStream(r.read(len, "the frame")));
    }

    public byte[] formatPacked(Message m)
    {
        return format(m, true);
    }

    public Message parsePacked(Stream s)
    {
        return parse(new Reader(s), true);
    }

    public Message parsePacked(byte[] b)
    {
        return parsePacked(new MemoryStream(b));
    }

    private byte[] format(Message m, bool packed)
    {
        Message sent = new Message();
        BinaryString bs = new BinaryString();
        ISOField mti = get(m, ISOBits.MTI, sent);
        if(!packed)
        {
            formatOptional(m, ISOBits.FH_IDENT, bs, sent);
            formatOptional(m, ISOBits.FH_DCP, bs, sent);
        }
        bs.append(packed ? Hex.fromString(mti.getStringValue()) : text(mti.value));
        Bitmap b0 = (Bitmap)get(m, ISOBits.F0_BITMAP0, sent);
        bs.append(formatBitmap(b0, packed));
        Bitmap b1 = null;
        if(b0.getBit(ISOBits.F1_BITMAP1))
        {
            b1 = (Bitmap)get(m, ISOBits.F1_BITMAP1, sent);
            bs.append(formatBitmap(b1, packed));
        }
        for(int no = 2; no <= 128; no++)
        {
            Bitmap b = no <= 64 ? b0 : b1;
            if(b != null && b.getBit(no))
                bs.append(formatField(get(m, no, sent), packed));
        }
        if(!packed)
            formatOptional(m, ISOBits.FF_FOT, bs, sent);
        debug("Formatted", sent, packed, bs.length());
        return bs.getData();
    }

    private Message parse(Reader r, bool packed)
    {
        Message m = new Message();
        if(!packed)
        {
            parseOptional(r, ISOBits.FH_IDENT, m);
            parseOptional(r, ISOBits.FH_DCP, m);
        }
        byte[] mti = packed ? lib.getBytes(Hex.toString(r.read(2, "the MTI"))) : ascii(r.read(4, "the MTI"));
        // The first digit of the MTI tells the version of every field.
        int version = mti[0] - '0';
        if(version < 0 || version > 2)
            version = 0;
        m.putISOField(new ISOField(ISOBits.MTI, mti, version, conf));
        Bitmap b0 = new Bitmap(ISOBits.F0_BITMAP0, parseBitmap(r, packed), version, conf);
        m.putISOField(b0);
        Bitmap b1 = null;
        if(b0.getBit(ISOBits.F1_BITMAP1))
        {
            b1 = new Bitmap(ISOBits.F1_BITMAP1, parseBitmap(r, packed), version, conf);
            m.putISOField(b1);
        }
        for(int no = 2; no <= 128; no++)
        {
            Bitmap b = no <= 64 ? b0 : b1;
            if(b != null && b.getBit(no))
                m.putISOField(new ISOField(no, parseField(r, no, version, packed), version, conf));
        }
        if(!packed)
            parseOptional(r, ISOBits.FF_FOT, m);
        debug("Parsed", m, packed, r.count);
        return m;
    }

    /// <summary>The field, which must be in the message; it is also put into sent.</summary>
    private static ISOField get(Message m, int no, Message sent)
    {
        ISOField f = m.getISOField(no);
        if(f == null)
            throw new Exception("Field " + no + " is to be formatted but the message lacks it");
        sent.putISOField(f);
        return f;
    }

    // Header and footer fields go only when version 0 of the Config gives them a max length.
    private void formatOptional(Message m, int no, BinaryString bs, Message sent)
    {
        if(conf.getMaxLength(no, 0) > 0)
            bs.append(formatField(get(m, no, sent), false));
    }

    private void parseOptional(Reader r, int no, Message m)
    {
        if(conf.getMaxLength(no, 0) > 0)
            m.putISOField(new ISOField(no, parseField(r, no, 0, false), 0, conf));
    }

    // Packed bitmaps, and plain ones unless the Config asks for hex, are 8 raw bytes.
    private byte[] formatBitmap(Bitmap b, bool packed)
    {
        return packed || !conf.isBitmapFormat() ? b.value : text(lib.getBytes(b.getStringValue()));
    }

    private byte[] parseBitmap(Reader r, bool packed)
    {
        if(packed || !conf.isBitmapFormat())
            return r.read(8, "a bitmap");
        return Hex.fromString(lib.toString(ascii(r.read(16, "a bitmap"))));
    }

    private byte[] formatField(ISOField f, bool packed)
    {
        int type = checkType(f.no, f.version);
        int max = conf.getMaxLength(f.no, f.version);
        int kind = CONTENT[type];
        int digits = PREFIX[type];
        byte[] v = f.value;
        if(v.Length > max)
            throw new Exception("Field " + f.no + ": the value of " + v.Length + " is longer than its max length " + max);
        if(digits == 0)
            v = pad(v, max, kind);
        byte[] body;
        if(kind == B)
            body = v;
        else if(packed && kind != AN)
            body = pack(lib.toString(v), kind);
        else
            body = text(v);
        if(digits == 0)
            return body;
        BinaryString bs = new BinaryString(body);
        // The prefix counts digits for n and z, bytes for an and b: v.Length either way.
        if(packed)
            bs.prepend(packLength(v.Length, (digits + 1) / 2));
        else
            bs.prepend(text(lib.getBytes(v.Length.ToString("D" + digits))));
        return bs.getData();
    }

    private byte[] parseField(Reader r, int no, int version, bool packed)
    {
        int type = checkType(no, version);
        int max = conf.getMaxLength(no, version);
        int kind = CONTENT[type];
        int digits = PREFIX[type];
        string what = "field " + no;
        int len = max;
        if(digits > 0)
        {
            if(!packed)
                len = number(lib.toString(ascii(r.read(digits, what))), what);
            else if(conf.isBinpackedlength())
                len = (int)unsigned(r.read((digits + 1) / 2, what));
            else
                len = number(Hex.toString(r.read((digits + 1) / 2, what)), what);
            if(len > max)
                throw new Exception("Field " + no + ": the length " + len + " is above its max length " + max);
        }
        if(!packed || kind == AN || kind == B)
        {
            byte[] b = r.read(len, what);
            return kind == B ? b : ascii(b);
        }
        string d = Hex.toString(r.read((len + 1) / 2, what));
        if(len % 2 == 1)
            d = kind == Z && conf.isPackedTrack2PaddedRightWithF() ? d.Substring(0, len) : d.Substring(1);
        return lib.getBytes(d);
    }

    private int checkType(int no, int version)
    {
        int type = conf.getType(no, version);
        if(type < 0 || type >= PREFIX.Length)
            throw new Exception("Field " + no + ": unknown type " + type);
        return type;
    }

    // A fixed field is padded to its length: n with 0 on the left, b with zero bytes on the right,
    // text with spaces on the right.
    private static byte[] pad(byte[] v, int len, int kind)
    {
        if(v.Length >= len)
            return v;
        byte[] p = new byte[len - v.Length];
        if(kind != B)
            Array.Fill(p, kind == N ? (byte)'0' : (byte)' ');
        BinaryString bs = new BinaryString(v);
        if(kind == N)
            bs.prepend(p);
        else
            bs.append(p);
        return bs.getData();
    }

    // Digits two a byte; in track data = is D. An odd count gets a 0 on the left, or for track data
    // an F on the right when the Config asks for it.
    private byte[] pack(string d, int kind)
    {
        if(kind == Z)
            d = d.Replace('=', 'D');
        if(d.Length % 2 == 1)
            d = kind == Z && conf.isPackedTrack2PaddedRightWithF() ? d + "F" : "0" + d;
        return Hex.fromString(d);
    }

    // A packed length prefix: BCD, or a big-endian binary number when the Config asks for it.
    private byte[] packLength(int len, int bytes)
    {
        if(!conf.isBinpackedlength())
            return Hex.fromString(len.ToString("D" + (bytes * 2)));
        byte[] b = new byte[bytes];
        for(int i = bytes - 1; i >= 0; i--)
        {
            b[i] = (byte)len;
            len >>= 8;
        }
        return b;
    }

    private static long unsigned(byte[] b)
    {
        long n = 0;
        foreach(byte x in b)
            n = (n << 8) | x;
        return n;
    }

    private static int number(string s, string what)
    {
        int n;
        if(!int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out n))
            throw new Exception("Bad length '" + s + "' in " + what);
        return n;
    }

    // Characters on the wire are EBCDIC when the Config says so; in the Message they stay ASCII.
    private byte[] text(byte[] ascii)
    {
        return conf.isEbcdic() ? EBCDIC.fromAscii(ascii) : ascii;
    }

    private byte[] ascii(byte[] wire)
    {
        return conf.isEbcdic() ? EBCDIC.toAscii(wire) : wire;
    }

    private void debug(string what, Message m, bool packed, int length)
    {
        if(output == null || debuglevel < 1)
            return;
        string s = what + (packed ? " packed" : " plain") + " message MTI=" + m.getISOField(ISOBits.MTI).getStringValue() + " length=" + length + Environment.NewLine;
        for(int no = ISOBits.FH_IDENT; debuglevel >= 3 && no <= ISOBits.FF_FOT; no++)
        {
            ISOField f = m.getISOField(no);
            if(f != null)
                s += "Field " + no + "='" + f.getStringValue() + "'" + Environment.NewLine;
        }
        output.Write(lib.getBytes(s));
        output.Flush();
    }

    /// <summary>Reads exactly the bytes asked for and counts them; the end of the stream throws.</summary>
    private class Reader
    {
        private readonly Stream s;
        internal int count = 0;

        internal Reader(Stream s)
        {
            this.s = s;
        }

        internal byte[] read(int n, string what)
        {
            byte[] b = new byte[n];
            for(int got = 0; got < n; )
            {
                int k = s.Read(b, got, n - got);
                if(k <= 0)
                    throw new Exception("The stream ends inside " + what);
                got += k;
            }
            count += n;
            return b;
        }
    }
}
}
