/*
 * Checks packed (BCD) formatting, partly by running the sample's packed commands and comparing
 * their console output with expected field values and hex, and partly by formatting single fields
 * directly. For the two round-trip samples, the expected hex is cut from the sample's own input
 * strings, which source reads out of src/test.cs.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using com.landalio.ISO8583;
using com.landalio.util;
using Xunit;

namespace isotest.Tests
{
public class PackedFormatTests
{
    private static readonly string NL = Environment.NewLine;

    private static string source(string pattern)
    {
        string dir = AppContext.BaseDirectory;
        // Walks up from the test binary's folder until it reaches a directory that holds
        // src/test.cs.
        while(!File.Exists(Path.Combine(dir, "src", "test.cs")))
            dir = Path.GetDirectoryName(dir);
        return Regex.Match(File.ReadAllText(Path.Combine(dir, "src", "test.cs")), pattern).Groups[1].Value;
    }

    [Fact]
    public void test4ParsesAndFormatsBackThePackedMessage()
    {
        string o = Run.main("test4", "1");
        Assert.Contains("binpackedlength=True" + NL, o);
        Assert.Contains("version=0 field=48 type=7 maxlength=99" + NL, o);
        Assert.Contains("FH_IDENT type=1 length=44" + NL, o);
        Assert.Contains("Parsed length =165" + NL, o);
        foreach(string f in new string[]{"2='1123030002806364'", "4='000000007500'", "19='840'", "22='0320'", "32='514503'",
            "48='\\\u00F0\u00F3'", "59='" + lib.toString(Hex.fromString("F5F3F0F0F0F1F7F0F2F5")) + "'", "60='2'"})
            Assert.Equal(2, o.Split("Found field " + f + NL).Length - 1);
        string input = source("String oamsg=\"([0-9A-F]+)\"");
        // The expected output is the input hex with its first 48 hex digits and its last 2
        // removed.
        Assert.Contains("Formatting result in hex=" + input.Substring(48, input.Length - 50) + NL, o);
        Assert.DoesNotContain("There was error", o);
    }

    [Fact]
    public void test0800FormatsPacked()
    {
        string o = Run.main("test0800", "1");
        Assert.Contains("Formatting result in hex=08008220600000000800040000000000000005292130599876544510032377777777777777770001" + NL, o);
    }

    [Fact]
    public void testhcomParsesTheHeaderedMessageAndFormatsItBack()
    {
        string o = Run.main("testhcom", "1");
        foreach(string f in new string[]{"3='004000'", "11='005486'", "23='003'", "24='115'",
            "35='4386160000003333D08122011791385000000'"})
            Assert.Contains("Found field " + f + NL, o);
        Assert.Contains("value from ebcdic 41='11700077'" + NL, o);
        Assert.Contains("value from ebcdic 42='000001910000777'" + NL, o);
        Assert.Contains("value from ebcdic 62='001199'" + NL, o);
        // the message in the sample's input is 218 bytes; the 5-byte header makes 223
        Assert.Contains("Prepending length 2 bytes and value 223 (00DF)" + NL, o);
        Assert.Contains("Length is 223" + NL, o);
        Assert.Contains("Header is 6001158000" + NL, o);
        string input = source("Hex.fromString\\(\"(6001158000[0-9A-F]+)\"\\)");
        // 446 hex digits are 223 bytes, the length stated in the prefix, so with 00DF in front
        // this is the whole framed message.
        Assert.Contains("formatted message ='" + NL + lib.toString(Hex.fromString("00DF" + input.Substring(0, 446))) + "'", o);
        Assert.DoesNotContain("There was error", o);
    }

    private static byte[] packed(Config conf, int no, string value)
    {
        byte[] b = new ISO8583II(conf).formatPacked(Iso.build(conf, "0100", (no, value)));
        Assert.Equal(value, Iso.value(new ISO8583II(conf).parsePacked(b), no));
        // The value must first parse back unchanged. The first 10 bytes are then dropped, which
        // test0800's expected hex shows to be the two-byte MTI and the eight-byte bitmap, so only
        // the field's own bytes are compared.
        return b[10..];
    }

    [Fact]
    public void oddDigitCountsGetALeadingZeroNibble()
    {
        Config conf = new Config();
        // The three digits "840" fill two bytes as 0840; variable field 2 with "12345" gets the
        // length 05 and then 012345.
        Assert.Equal("0840", Hex.toString(packed(conf, 19, "840")));
        Assert.Equal("05012345", Hex.toString(packed(conf, 2, "12345")));
    }

    [Fact]
    public void track2IsPaddedLeftWithZeroOrRightWithF()
    {
        Config conf = new Config();
        // Nine characters give the length 09. The odd count is filled by a zero nibble in front
        // or, with the option set, by an F at the end.
        Assert.Equal("0901234D5678", Hex.toString(packed(conf, 35, "1234D5678")));
        conf.setPackedTrack2PaddedRightWithF(true);
        Assert.Equal("091234D5678F", Hex.toString(packed(conf, 35, "1234D5678")));
    }

    [Fact]
    public void lengthPrefixIsBcdOrBinary()
    {
        Config conf = new Config();
        // A 12-character field gets the length 0012 in BCD by default and 000C once the binary
        // length option is on.
        Assert.Equal("0012" + Hex.toString(lib.getBytes("ABCDEFGHIJKL")), Hex.toString(packed(conf, 48, "ABCDEFGHIJKL")));
        conf.setBinpackedlength(true);
        Assert.Equal("000C" + Hex.toString(lib.getBytes("ABCDEFGHIJKL")), Hex.toString(packed(conf, 48, "ABCDEFGHIJKL")));
    }
}
}
