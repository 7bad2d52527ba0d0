using System;
using System.Collections.Generic;
using com.landalio.util;

namespace com.landalio.ISO8583
{
/// <summary>
/// Tag-value data with 2-character tags: each tag goes out as its value length in 2 decimal digits,
/// the tag, then the value.
/// </summary>
public class LLTTVField
{
    private readonly List<string> tags = new List<string>();
    private readonly List<byte[]> values = new List<byte[]>();

    /// <summary>A tag set again keeps its place and takes the new value.</summary>
    public void setTagValue(string tag, byte[] value)
    {
        int i = tags.IndexOf(tag);
        if(i < 0)
        {
            tags.Add(tag);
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
            bs.append(lib.getBytes(values[i].Length.ToString("D2") + tags[i]));
            bs.append(values[i]);
        }
        return bs.getData();
    }
}
}
