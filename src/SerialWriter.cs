using System.IO;

/// <summary>
/// Writes each value as it is visited. Every call returns false, because the argument is left as
/// it was, so callers never reallocate while writing.
/// </summary>
public class SerialWriter : Serializer
{
    private readonly BinaryWriter writer;

    public SerialWriter(Stream stream)
    {
        writer = new BinaryWriter(stream);
    }

    public override bool IsReading { get { return false; } }

    public void Flush()
    {
        writer.Flush();
    }

    public override bool Serialize(ref bool data) { writer.Write(data); return false; }

    public override bool Serialize(ref char data) { writer.Write(data); return false; }

    public override bool Serialize(ref short data) { writer.Write(data); return false; }

    public override bool Serialize(ref int data) { writer.Write(data); return false; }

    public override bool Serialize(ref long data) { writer.Write(data); return false; }

    public override bool Serialize(ref float data) { writer.Write(data); return false; }

    public override bool Serialize(ref byte data) { writer.Write(data); return false; }

    /// <summary>
    /// A leading flag tells null from a string, so null and empty round-trip differently.
    /// </summary>
    public override bool Serialize(ref string data)
    {
        writer.Write(data != null);
        if (data != null)
            writer.Write(data);
        return false;
    }

    /// <summary>
    /// The length comes first, with -1 standing for null.
    /// </summary>
    public override bool Serialize(ref byte[] data)
    {
        writer.Write(data != null ? data.Length : -1);
        if (data != null)
            writer.Write(data);
        return false;
    }

    /// <summary>
    /// Writes len, then the first len bytes of data.
    /// </summary>
    public override bool Serialize(ref byte[] data, ref int len)
    {
        writer.Write(len);
        writer.Write(data, 0, len);
        return false;
    }
}
