using System;
using System.IO;
using com.landalio.ISO8583;
using com.landalio.util;
using Xunit;

namespace isotest.Tests
{
public class MessageModelTests
{
    [Fact]
    public void testbitmapSetsEveryBitAndIgnoresBitZero()
    {
        // Bit 0 is outside every bitmap's range, so setting it leaves all bits clear.
        string o = Run.main("testbitmap", "1");
        Assert.Contains("Set bit      1 bi contents=\t8000000000000000 \t\tbits=10000000 00000000 ", o);
        Assert.Contains("Set bit      64 bi contents=\t0000000000000001 ", o);
        Assert.Equal(2, o.Split("Finally bitmap with all bis set=FFFFFFFFFFFFFFFF").Length - 1);
        Assert.Contains("Set bit      0 bi contents=\t0000000000000000 ", o);
        Assert.Contains("1 cycles done in", o);
    }

    [Fact]
    public void tlvlvtFormatsBothTagLayouts()
    {
        string o = Run.main("tlvlvt");
        // Each tag goes as length, tag, value: 05 01 12345, then 03 02 777, then 12 45
        // 999999999777.
        Assert.Contains("Formatted LLVVTT=05011234503027771245999999999777" + Environment.NewLine, o);
        // Each tag goes as 2 raw tag bytes, then a 2-byte big-endian length, then the value; 12
        // bytes give 000C.
        string ttllv = lib.toString(Hex.fromString("A0AC0005")) + "12345" + lib.toString(Hex.fromString("40600003")) + "777"
            + lib.toString(Hex.fromString("6044000C")) + "999999999777";
        Assert.Contains("Formatted TtLlV=" + ttllv + Environment.NewLine, o);
    }

    [Fact]
    public void secondaryBitmapHoldsBits65To128()
    {
        Config conf = new Config();
        Bitmap b0 = new Bitmap(ISOBits.F0_BITMAP0, conf);
        Bitmap b1 = new Bitmap(ISOBits.F1_BITMAP1, conf);
        // Bit 127 is index 62 of bitmap 1, mask 02 in its last byte; bitmap 0 ignores it.
        b1.setBit(127, true);
        b0.setBit(127, true);
        Assert.Equal("0000000000000002", b1.getStringValue());
        Assert.True(b1.getBit(127));
        // 63 is below bitmap 1's range, so it reads false.
        Assert.False(b1.getBit(63));
        Assert.Equal("0000000000000000", b0.getStringValue());
    }

    [Fact]
    public void customSettingsChangeOnlyTheirVersion()
    {
        Config conf = new Config();
        conf.setCustomType(12, 1, 2);
        conf.setCustomMaxLength(12, 1, 9);
        string o = printed(conf);
        // The public getters read version 0, which keeps its own type 0 and length 6.
        Assert.Contains("version=0 field=12 type=0 maxlength=6" + Environment.NewLine, o);
        Assert.Contains("version=1 field=12 type=2 maxlength=9" + Environment.NewLine, o);
        // version 2 was copied from version 1 before the change
        Assert.Contains("version=2 field=12 type=0 maxlength=12" + Environment.NewLine, o);
        Assert.Contains("version=2 field=48 type=8 maxlength=999" + Environment.NewLine, o);
        Assert.Equal(0, conf.getType(12));
        Assert.Equal(6, conf.getMaxLength(12));
    }

    [Fact]
    public void settingATagAgainReplacesItsValueInPlace()
    {
        LLTTVField s1 = new LLTTVField();
        s1.setTagValue("01", lib.getBytes("12345"));
        s1.setTagValue("02", lib.getBytes("777"));
        // Tag 01 keeps first place and takes the new one-byte value 9.
        s1.setTagValue("01", lib.getBytes("9"));
        Assert.Equal("010190302777", lib.toString(s1.formatTags()));

        TtLlVField s2 = new TtLlVField();
        s2.setTagValue(new byte[]{0xA0, 0xAC}, lib.getBytes("12345"));
        s2.setTagValue(new byte[]{0x40, 0x60}, lib.getBytes("777"));
        s2.setTagValue(new byte[]{0xA0, 0xAC}, lib.getBytes("9"));
        // The bytes are A0AC 0001 39, then 4060 0003 373737.
        Assert.Equal("A0AC00013940600003373737", Hex.toString(s2.formatTags()));
    }

    private static string printed(Config conf)
    {
        StringWriter w = new StringWriter();
        conf.printConfig(w);
        return w.ToString();
    }
}
}
