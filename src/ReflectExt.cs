/*
 * Reports whether a type is a value type, such as a struct or enum.
 */
using System;

public static class ReflectExt
{
    /// <summary>
    /// A null type throws a NullReferenceException.
    /// </summary>
    public static bool IsValueType(Type type)
    {
        return type.IsValueType;
    }
}
