/*
 * Gives one API for reading and writing: each Serialize(ref x) writes x, or replaces x with what
 * was read, as IsReading says. One routine listing a type's fields therefore serves both
 * directions, provided its calls keep the same order. Subclasses implement the primitive
 * overloads, and the rest build arrays, Unity vectors and colours, DateTime and TimeSpan from
 * them.
 */
using System;
using UnityEngine;

public abstract class Serializer
{
    public int Version;

    /// <summary>
    /// Derived, so a subclass defines only IsReading.
    /// </summary>
    public bool IsWriting { get { return !IsReading; } }
    public abstract bool IsReading { get; }

    #region Base Serialization Methods

    public abstract bool Serialize(ref bool data);

    public abstract bool Serialize(ref char data);

    public abstract bool Serialize(ref short data);

    public abstract bool Serialize(ref int data);

    public abstract bool Serialize(ref long data);

    public abstract bool Serialize(ref float data);

    public abstract bool Serialize(ref string data);

    public abstract bool Serialize(ref byte data);

    public abstract bool Serialize(ref byte[] data);

    public abstract bool Serialize(ref byte[] data, ref int len);

    #endregion Base Serialization Methods

    #region Misc Serialization Options

    /// <summary>
    /// The layout is a length, -1 for null, then each element. On read, -1 yields null, and an
    /// existing array is reused only if its length matches. The results are ORed, so this returns
    /// true if any call did.
    /// </summary>
    public bool Serialize(ref int[] data)
    {
        int len = (data != null ? data.Length : -1);
        bool written = Serialize(ref len);
        if (len >= 0)
        {
            if (data == null || len != data.Length)
                data = new int[len];

            for (int a = 0; a < len; a++)
                written |= Serialize(ref data[a]);
        }
        else data = null;
        return written;
    }

    public bool Serialize(ref string[] data)
    {
        int len = (data != null ? data.Length : -1);
        bool written = Serialize(ref len);
        if (len >= 0)
        {
            if (data == null || len != data.Length)
                data = new string[len];

            for (int a = 0; a < len; a++)
                written |= Serialize(ref data[a]);
        }
        else data = null;
        return written;
    }

    /// <summary>
    /// Writes x, y, z, w in that order and returns only the last call's result; the other vector
    /// and colour overloads follow the same pattern.
    /// </summary>
    public bool Serialize(ref Quaternion rot)
    {
        Serialize(ref rot.x);
        Serialize(ref rot.y);
        Serialize(ref rot.z);
        return Serialize(ref rot.w);
    }

    public bool Serialize(ref Vector2 pos)
    {
        Serialize(ref pos.x);
        return Serialize(ref pos.y);
    }

    public bool Serialize(ref Vector3 pos)
    {
        Serialize(ref pos.x);
        Serialize(ref pos.y);
        return Serialize(ref pos.z);
    }

    public bool Serialize(ref Color col)
    {
        Serialize(ref col.r);
        Serialize(ref col.g);
        Serialize(ref col.b);
        return Serialize(ref col.a);
    }

    public bool Serialize(ref Color32 col)
    {
        Serialize(ref col.r);
        Serialize(ref col.g);
        Serialize(ref col.b);
        return Serialize(ref col.a);
    }

    /// <summary>
    /// Stored as ticks, so the DateTimeKind is not kept.
    /// </summary>
    public bool Serialize(ref DateTime data)
    {
        // The caller's value is replaced even when writing, so it comes back with an unspecified
        // Kind.
        long ticks = data.Ticks;
        bool written = Serialize(ref ticks);
        data = new DateTime(ticks);
        return written;
    }

    public bool Serialize(ref TimeSpan data)
    {
        long ticks = data.Ticks;
        bool written = Serialize(ref ticks);
        data = new TimeSpan(ticks);
        return written;
    }

    /// <summary>
    /// The argument is a copy: when writing it comes back unchanged, and when reading the read
    /// value is returned, so x = s.SerializeInline(x) works both ways.
    /// </summary>
    public bool SerializeInline(bool value) { Serialize(ref value); return value; }

    public string SerializeInline(string value) { Serialize(ref value); return value; }

    public short SerializeInline(short value) { Serialize(ref value); return value; }

    public int SerializeInline(int value) { Serialize(ref value); return value; }

    public float SerializeInline(float value) { Serialize(ref value); return value; }

    public long SerializeInline(long value) { Serialize(ref value); return value; }

    public Vector3 SerializeInline(Vector3 value) { Serialize(ref value); return value; }

    public Quaternion SerializeInline(Quaternion value) { Serialize(ref value); return value; }

    public Color SerializeInline(Color value) { Serialize(ref value); return value; }

    public Color32 SerializeInline(Color32 value) { Serialize(ref value); return value; }

    #endregion Misc Serialization Options
}
