using System;
using System.Collections.Generic;

namespace com.landalio.ISO8583
{
/// <summary>
/// The fields of one message, by number.
/// </summary>
public class Message
{
    private readonly Dictionary<int, ISOField> fields;

    public Message()
    {
        fields = new Dictionary<int, ISOField>();
    }

    /// <summary>A copy of the other message's field table; the fields themselves are shared.</summary>
    public Message(Message other)
    {
        fields = new Dictionary<int, ISOField>(other.fields);
    }

    /// <summary>Puts the field under its number, in place of any field there.</summary>
    public void putISOField(ISOField f)
    {
        fields[f.no] = f;
    }

    /// <summary>The field, or null.</summary>
    public ISOField getISOField(int no)
    {
        ISOField f;
        return fields.TryGetValue(no, out f) ? f : null;
    }
}
}
