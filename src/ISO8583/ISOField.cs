using System;
using com.landalio.util;

namespace com.landalio.ISO8583
{
/// <summary>
/// One field of a message: its number, the version whose field table formats it, and its value as
/// bytes (the string form is one char a byte).
/// </summary>
public class ISOField
{
    internal readonly int no;
    internal readonly int version;
    internal readonly byte[] value;
    private readonly Config conf;

    public ISOField(int no, string value, Config conf) : this(no, value, 0, conf)
    {
    }

    public ISOField(int no, string value, int version, Config conf) : this(no, lib.getBytes(value), version, conf)
    {
    }

    public ISOField(int no, byte[] value, int version, Config conf)
    {
        this.no = no;
        this.value = value;
        this.version = version;
        this.conf = conf;
    }

    public virtual string getStringValue()
    {
        return lib.toString(value);
    }

    public byte[] getBinaryValue()
    {
        return value;
    }

    public long getLongValue()
    {
        return long.Parse(getStringValue());
    }

    /// <summary>The type that the Config gives this field in its version.</summary>
    public int getType()
    {
        return conf.getType(no, version);
    }
}
}
