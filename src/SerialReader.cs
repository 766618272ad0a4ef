using System.IO;

/// <summary>
/// Reads what SerialWriter wrote, in the same order. Every call returns true, because a value was
/// read into the argument. A stream that ends early throws EndOfStreamException.
/// </summary>
public class SerialReader : Serializer
{
    private readonly BinaryReader reader;

    public SerialReader(Stream stream)
    {
        reader = new BinaryReader(stream);
    }

    public override bool IsReading { get { return true; } }

    public override bool Serialize(ref bool data) { data = reader.ReadBoolean(); return true; }

    public override bool Serialize(ref char data) { data = reader.ReadChar(); return true; }

    public override bool Serialize(ref short data) { data = reader.ReadInt16(); return true; }

    public override bool Serialize(ref int data) { data = reader.ReadInt32(); return true; }

    public override bool Serialize(ref long data) { data = reader.ReadInt64(); return true; }

    public override bool Serialize(ref float data) { data = reader.ReadSingle(); return true; }

    public override bool Serialize(ref byte data) { data = reader.ReadByte(); return true; }

    /// <summary>
    /// A leading flag tells null from a string, so null and empty round-trip differently.
    /// </summary>
    public override bool Serialize(ref string data)
    {
        data = reader.ReadBoolean() ? reader.ReadString() : null;
        return true;
    }

    /// <summary>
    /// The length comes first, with -1 standing for null.
    /// </summary>
    public override bool Serialize(ref byte[] data)
    {
        int len = reader.ReadInt32();
        data = len < 0 ? null : ReadBytes(len);
        return true;
    }

    /// <summary>
    /// Reads len bytes into data, which is reallocated only when it is too short.
    /// </summary>
    public override bool Serialize(ref byte[] data, ref int len)
    {
        len = reader.ReadInt32();
        if (data == null || data.Length < len)
            data = new byte[len];
        System.Array.Copy(ReadBytes(len), data, len);
        return true;
    }

    private byte[] ReadBytes(int len)
    {
        byte[] bytes = reader.ReadBytes(len);
        if (bytes.Length != len)
            throw new EndOfStreamException();
        return bytes;
    }
}
