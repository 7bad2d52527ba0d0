using System;
using System.Collections.Generic;
using com.landalio.util;

namespace com.landalio.ISO8583
{
/// <summary>
/// Tag-value data with 2-byte tags: each tag goes out as its 2 bytes, the value length as 2 bytes
/// big-endian, then the value.
/// </summary>
public class TtLlVField
{
    private readonly List<string> tags = new List<string>();
    private readonly List<byte[]> values = new List<byte[]>();

    /// <summary>A tag set again keeps its place and takes the new value.</summary>
    public void setTagValue(byte[] tag, byte[] value)
    {
        int i = tags.IndexOf(lib.toString(tag));
        if(i < 0)
        {
            tags.Add(lib.toString(tag));
            values.Add(value);
        }
        else
            values[i] = value;
    }

    /// <summary>The tags in the order first set.</summary>
    public byte[] formatTags()
    {
        BinaryString bs = new BinaryString();
        for(int i = 0; i < tags.Count; i++)
        {
            bs.append(lib.getBytes(tags[i]));
            bs.append(lib.toBytes((short)values[i].Length));
            bs.append(values[i]);
        }
        return bs.getData();
    }
}
}
