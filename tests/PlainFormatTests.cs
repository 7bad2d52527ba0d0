/*
 * Checks plain-format messages, first through the sample's commands, whose console output is
 * searched for the formatted text and the per-field lines, and then by calling ISO8583II directly
 * with a Config and messages built by Iso.build. The direct tests show that a Config change made
 * after the ISO8583II was created still applies to the next format or parse. They also show that a
 * message formatted under given settings parses back to the same field values. Faults in
 * formatting or parsing surface as exceptions whose message names the field or the frame.
 */
using System;
using System.IO;
using com.landalio.ISO8583;
using com.landalio.util;
using Xunit;

namespace isotest.Tests
{
public class PlainFormatTests
{
    private static readonly string NL = Environment.NewLine;

    // test1's first message: LL frame, MTI, raw bitmaps, fields 3 to 127.
    private static readonly string TEST1 = lib.toString(Hex.fromString("00B5")) + "0100"
        + lib.toString(Hex.fromString("B2388000201100120000000000000002"))
        + "033000000000000250052921305900000021305905290530304443330000000012=0412000123000"
        + "010047900123456789012          010529213059FO00000000007131103000"
        + "1C011    MerSpec";

    [Fact]
    public void test1FormatsAndParsesBackInEveryMode()
    {
        string o = Run.main("test1", "2");
        Assert.Contains("The formatted message='" + TEST1 + "'", o);
        Assert.Contains("Found field 127='    MerSpec'", o);
        Assert.DoesNotContain("There was error", o);
        Assert.Contains("2 cycles done in", o);

        o = Run.main("test1", "2", "nodebug");
        // With nodebug, counting the line ends shows that only two lines are printed, and one of
        // them must be the cycles summary.
        Assert.Equal(2, o.Split(NL).Length - 1);
        Assert.Contains("2 cycles done in", o);

        o = Run.main("test1", "1", "debug", "ebcdic");
        // In EBCDIC mode the length prefix and the bitmap bytes match TEST1's, while the MTI
        // becomes F0F1F0F0.
        Assert.Contains("The formatted message='" + lib.toString(Hex.fromString("00B5F0F1F0F0B238800020110012")), o);
        Assert.DoesNotContain("There was error", o);
    }

    [Fact]
    public void test3PrintsTheFormattedMessage()
    {
        string o = Run.main("test3", "1");
        Assert.Contains("The formatted message='" + TEST1 + "'", o);
        Assert.DoesNotContain("There was error", o);
    }

    [Fact]
    public void testx100SendsItsVersionAndRefusesOthers()
    {
        string o = Run.main("testx100", "1", "1");
        Assert.Contains("1100", o);
        Assert.Contains("052921305900000000000021305905290530", o);
        Assert.DoesNotContain("There was error", o);
        // Version 5 is refused with a message that names the allowed values.
        Assert.Contains("Invalid version 5 valid values are 0,1,2", Run.main("testx100", "5"));
    }

    [Fact]
    public void test2ParsesAndFormatsBackByteForByte()
    {
        string o = Run.main("test2", "1");
        foreach(string f in new string[]{"-1='0200'", "0='B238800128E19018'", "1='0000000010000010'", "12='091728'",
            "32='984000236'", "35='1111222233334444=00081010000000000000'", "41='00000000433GD   '",
            "43='MASTERCARD      TEST AST. LOUIS    MO US'", "48='NOTUSED" + new string(' ', 37) + "'",
            "52='2AEAF33D1F8D93B3'", "61='FCM PHOE2000P'", "100='00000000000'", "124='0'"})
            Assert.Contains("Found field " + f + NL, o);
        // The input is taken from the sample's own log line and must come back byte for byte after
        // formatting.
        string input = o.Split("Message to parse: '")[1].Split("'" + NL)[0];
        Assert.Contains("The cust header and formatted message ='" + NL + input + "'", o);
        Assert.DoesNotContain("There was error", o);
    }

    [Fact]
    public void test5ParsesTheNestedFieldAndRebuildsIt()
    {
        string o = Run.main("test5", "1");
        foreach(string f in new string[]{"2='1123440000000254'", "15='0211'", "22='901'", "28='C00000000'",
            "41='ATM00001'", "43='TEST LOCATION          TEST         00GB'", "123='211201213144002'"})
            Assert.Equal(2, o.Split("Found field " + f + NL).Length - 1);
        Assert.Equal(2, o.Split("F127:Found subfield 2='0000000055'").Length - 1);
        Assert.Contains("F127:Found subfield 22='211Merchandise3212<?xml version=\"1.0\" encoding=\"UTF-8\"?>  <PrepaidMerchandise>", o);
        // The second subfield 22 line shows the rebuilt value, which starts with the added text
        // and ends earlier than the original.
        Assert.Contains("F127:Found subfield 22='MY STUFF: what so ever 211Merchandise3212<?xml version=\"1.0\" encoding=\"UTF-8\"?>  <P'" + NL, o);
        Assert.DoesNotContain("There was error", o);
    }

    [Fact]
    public void testlvarxKeepsHeaderShortPrefixesAndField128()
    {
        string o = Run.main("testlvarx", "1");
        Assert.Contains("Found field -3='ML12345678'", o);
        Assert.Contains("Found field 59='xLvartext'", o);
        Assert.Contains("Found field 60='1311030'", o);
        // Field 128 comes back with two NUL characters after its text.
        Assert.Contains("Found field 128='xf128x\0\0'", o);
        // The formatted text carries one-digit length prefixes: 9 for the nine characters of
        // "xLvartext" and 7 for "1311030".
        Assert.Contains("9xLvartext71311030", o);
        Assert.DoesNotContain("Found field 129", o);
        Assert.DoesNotContain("There was error", o);
    }

    [Fact]
    public void licenseRunsTest1UnderTheGivenFile()
    {
        string o = Run.main("license", "some.lic");
        Assert.Contains("The formatted message='" + TEST1 + "'", o);
        Assert.Contains("1 cycles done in", o);
        // The license line must be the last thing printed, after the test1 run.
        Assert.EndsWith("License=some.lic is ok" + NL, o);
    }

    private static Message sample(Config conf)
    {
        // Mixes fixed numeric, track 2 with '=', padded text, a binary field with bytes 01 and FF,
        // and field 127, which needs the secondary bitmap.
        return Iso.build(conf, "0100", (3, "033000"), (35, "4443330000000012=0412000123000"), (43, "Paris"),
            (48, "900123"), (52, "\u0001\u00FF"), (127, "    MerSpec"));
    }

    [Fact]
    public void ebcdicAndAsciiGiveTheSameMessageBack()
    {
        Config ascii = new Config();
        Config ebcdic = new Config();
        ebcdic.setEbcdic(true);
        byte[] a = new ISO8583II(ascii).formatPlain(sample(ascii));
        byte[] e = new ISO8583II(ebcdic).formatPlain(sample(ebcdic));
        Assert.Equal("F0F1F0F0", Hex.toString(e).Substring(0, 8));
        // After the 4-byte MTI and two 8-byte raw bitmaps, bytes 20 to 23 are the start of field
        // 3; converted from EBCDIC, they must equal the ASCII bytes.
        Assert.Equal(EBCDIC.toAscii(e[20..24]), a[20..24]);
        Message ma = new ISO8583II(ascii).parsePlain(new MemoryStream(a));
        Message me = new ISO8583II(ebcdic).parsePlain(new MemoryStream(e));
        // -1 is the MTI and 0 and 1 are the bitmaps, as test2's field lines show.
        foreach(int no in new int[]{-1, 0, 1, 3, 35, 43, 48, 52, 127})
            Assert.Equal(Iso.value(ma, no), Iso.value(me, no));
        // Field 43 is padded with spaces to 40 characters, and field 52 is padded with NUL bytes
        // to eight.
        Assert.Equal("Paris" + new string(' ', 35), Iso.value(me, 43));
        Assert.Equal("\u0001\u00FF\0\0\0\0\0\0", Iso.value(me, 52));
    }

    [Fact]
    public void bitmapsGoAsHexTextOrRawBytes()
    {
        Config conf = new Config();
        Message m = Iso.build(conf, "0100", (3, "033000"));
        ISO8583II iso = new ISO8583II(conf);
        // By default the bitmap goes as eight raw bytes; with the option it is sixteen hex
        // characters, and parsing reads that form back.
        Assert.Equal("0100" + lib.toString(Hex.fromString("2000000000000000")) + "033000", lib.toString(iso.formatPlain(m)));
        // The option is set on the Config the ISO8583II already holds, and the next format follows
        // it.
        conf.setBitmapFormat(true);
        byte[] hex = iso.formatPlain(m);
        Assert.Equal("01002000000000000000033000", lib.toString(hex));
        Assert.Equal("033000", Iso.value(iso.parsePlain(new MemoryStream(hex)), 3));
    }

    [Fact]
    public void versionOfTheMtiSetsTheFieldTable()
    {
        Config conf = new Config();
        ISO8583II iso = new ISO8583II(conf);
        byte[] b = lib.getBytes("1100" + lib.toString(Hex.fromString("0010000000000000")) + "000000213059");
        Message m = iso.parsePlain(new MemoryStream(b));
        Assert.Equal("000000213059", Iso.value(m, 12));
        // Changing the first byte turns MTI 1100 into 0100; the same bytes then give field 12 only
        // six digits, "000000".
        b[0] = (byte)'0';
        Assert.Equal("000000", Iso.value(iso.parsePlain(new MemoryStream(b)), 12));
    }

    [Fact]
    public void faultsThrowNamingTheField()
    {
        Config conf = new Config();
        ISO8583II iso = new ISO8583II(conf);
        Exception e = Assert.ThrowsAny<Exception>(() => iso.formatPlain(Iso.build(conf, "0100", (41, "123456789"))));
        Assert.Contains("Field 41", e.Message);

        Message m = Iso.build(conf, "0100", (3, "033000"));
        ((Bitmap)m.getISOField(0)).setBit(4, true);
        e = Assert.ThrowsAny<Exception>(() => iso.formatPlain(m));
        Assert.Contains("Field 4", e.Message);

        byte[] b = iso.formatLLPlain(Iso.build(conf, "0100", (3, "033000"), (44, "ABC")));
        // Dropping the last byte makes the frame shorter than its LL prefix says.
        e = Assert.ThrowsAny<Exception>(() => iso.parseLLPlain(new MemoryStream(b[..^1])));
        Assert.Contains("frame", e.Message);
        // Skipping the 2-byte LL prefix and dropping the last byte leaves field 44 one byte short.
        e = Assert.ThrowsAny<Exception>(() => iso.parsePlain(new MemoryStream(b[2..^1])));
        Assert.Contains("field 44", e.Message);

        // Giving field 3 type 17 makes parsing fail, and the message names the unknown type.
        conf.setCustomType(3, 0, 17);
        e = Assert.ThrowsAny<Exception>(() => iso.parsePlain(new MemoryStream(b[2..])));
        Assert.Contains("Field 3: unknown type 17", e.Message);
    }

    [Fact]
    public void headerAndFooterGoOnlyWhenConfigured()
    {
        Config conf = new Config();
        ISO8583II iso = new ISO8583II(conf);
        Message m = Iso.build(conf, "0100", (3, "033000"));
        m.putISOField(new ISOField(ISOBits.FH_IDENT, "ML", conf));
        m.putISOField(new ISOField(ISOBits.FF_FOT, "END", conf));
        // Without a configured maximum length, the header and footer fields are left out of the
        // output.
        Assert.StartsWith("0100", lib.toString(iso.formatPlain(m)));
        Assert.EndsWith("033000", lib.toString(iso.formatPlain(m)));

        conf.setCustomMaxLength(ISOBits.FH_IDENT, 0, 4);
        conf.setCustomMaxLength(ISOBits.FF_FOT, 0, 3);
        byte[] b = iso.formatPlain(m);
        // With lengths 4 and 3, "ML" is padded to "ML  " before the MTI and "END" follows the last
        // field, and both parse back.
        Assert.StartsWith("ML  0100", lib.toString(b));
        Assert.EndsWith("033000END", lib.toString(b));
        Message p = iso.parsePlain(new MemoryStream(b));
        Assert.Equal("ML  ", Iso.value(p, ISOBits.FH_IDENT));
        Assert.Equal("END", Iso.value(p, ISOBits.FF_FOT));
    }

    [Fact]
    public void shortAndLongLengthPrefixes()
    {
        Config conf = new Config();
        conf.setCustomType(59, 0, 16);
        conf.setCustomMaxLength(59, 0, 9);
        conf.setCustomType(60, 0, 13);
        conf.setCustomMaxLength(60, 0, 99999);
        conf.setCustomType(61, 0, 14);
        conf.setCustomMaxLength(61, 0, 999999);
        ISO8583II iso = new ISO8583II(conf);
        byte[] b = iso.formatPlain(Iso.build(conf, "0100", (59, "abc"), (60, "de"), (61, "f")));
        // Type 16 with maximum 9 gets a one-digit length, "3abc"; type 13 with maximum 99999 gets
        // five digits, "00002de"; type 14 with maximum 999999 gets six, "000001f".
        Assert.EndsWith("3abc00002de000001f", lib.toString(b));
        Message p = iso.parsePlain(new MemoryStream(b));
        Assert.Equal("abc", Iso.value(p, 59));
        Assert.Equal("de", Iso.value(p, 60));
        Assert.Equal("f", Iso.value(p, 61));
    }
}
}
