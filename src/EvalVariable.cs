/*
 * Values used in expression evaluation live in fixed per-type ring buffers of 16 slots, and an
 * EvalVariable is a small handle naming a pool, a slot and a revision. The implicit conversions
 * and Create all go through IntlCreate, which takes the shared pool for the static type and writes
 * the value into that pool's next slot. Slots are reused in a cycle, so a handle's value is
 * overwritten after 16 more allocations of the same type.
 */
using System;

public abstract class UntypedVariablePool
{
    public const byte PoolSize = 16;
    public byte LastIndex;
    public Type Type;
    public byte Revision;

    public abstract string GetAsString(byte index);

    protected UntypedVariablePool()
    {
    }

    protected byte GetPrevIndex()
    {
        // Adding PoolSize before subtracting keeps the result from going below zero: LastIndex 0
        // gives (0 + 16 - 1) % 16 = 15.
        return (byte)(((LastIndex + PoolSize) - 1) % PoolSize);
    }

    protected byte GetNextIndex()
    {
        return (byte)((LastIndex + 1) % PoolSize);
    }

    /// <summary>
    /// Only the most recent slot can be given back, which moves LastIndex back by one; returning
    /// any other index leaves the ring unchanged.
    /// </summary>
    public void Return(byte index)
    {
        if (index == LastIndex)
            LastIndex = GetPrevIndex();
    }
}

public class UntypedVariablePool<T> : UntypedVariablePool
{
    public readonly static UntypedVariablePool<T> Instance = new UntypedVariablePool<T>();
    public readonly T[] Values = new T[PoolSize];

    public UntypedVariablePool()
    {
        Type = typeof(T);
    }

    public byte Allocate(T value)
    {
        LastIndex = GetNextIndex();
        Values[LastIndex] = value;

        return LastIndex;
    }

    public T Get(byte index)
    {
        return Values[index];
    }

    public override string GetAsString(byte index)
    {
        return Values[index].ToString();
    }
}

public struct EvalVariable
{
    public readonly static EvalVariable Invalid = new EvalVariable();

    public readonly UntypedVariablePool Pool;
    public readonly byte Index;
    public readonly byte Revision;

    public EvalVariable(UntypedVariablePool pool, byte index, byte revision)
    {
        Pool = pool;
        Index = index;
        Revision = revision;
    }

    public Type InnerType { get { return Pool.Type; } }

    public bool IsValid { get { return !object.ReferenceEquals(Pool, null); } }

    /// <summary>
    /// The check matches the exact generic pool type, so a handle to an int value fails
    /// IsType&lt;float&gt;.
    /// </summary>
    public bool IsType<T>()
    {
        return Pool is UntypedVariablePool<T>;
    }

    /// <summary>
    /// Casting to the wrong pool type throws InvalidCastException, so check IsType first.
    /// </summary>
    public T Get<T>()
    {
        var pool = (UntypedVariablePool<T>)Pool;
        return pool.Get(Index);
    }

    public static implicit operator EvalVariable(bool value)
    {
        return IntlCreate(value);
    }

    public static implicit operator EvalVariable(byte value)
    {
        return IntlCreate(value);
    }

    public static implicit operator EvalVariable(short value)
    {
        return IntlCreate(value);
    }

    public static implicit operator EvalVariable(int value)
    {
        return IntlCreate(value);
    }

    public static implicit operator EvalVariable(float value)
    {
        return IntlCreate(value);
    }

    public static implicit operator EvalVariable(double value)
    {
        return IntlCreate(value);
    }

    public static implicit operator EvalVariable(string value)
    {
        return IntlCreate(value);
    }

    public static EvalVariable Create(IValueContainer container)
    {
        return IntlCreate(container);
    }

    private static EvalVariable IntlCreate<T>(T value)
    {
        var pool = UntypedVariablePool<T>.Instance;
        var index = pool.Allocate(value);
        return new EvalVariable(pool, index, pool.Revision);
    }

    public override string ToString()
    {
        return Pool == null ? "-invalid-" : Pool.GetAsString(Index);
    }

    /// <summary>
    /// Invalid has a null Pool, so the handle reads as not valid once its slot has been returned.
    /// </summary>
    public static void Delete(ref EvalVariable value)
    {
        value.Pool.Return(value.Index);
        value = Invalid;
    }
}
