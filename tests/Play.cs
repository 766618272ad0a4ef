using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the player on a save folder of the test's own: starts the game as the player does and
/// feeds it device commands.
/// </summary>
public sealed class Play
{
    public readonly string Dir;
    readonly StringWriter console = new StringWriter();

    public Play(string dir = null, string cloud = null)
    {
        Dir = dir ?? Path.Combine(Path.GetTempPath(), "idle-td-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Dir);
        Environment.SetEnvironmentVariable("CLOUD_SAVE_PATH", cloud ?? Path.Combine(Dir, "cloud"));
        // Each start gets its own seed, the same from run to run.
        Environment.SetEnvironmentVariable("RANDOM_SEED", (++starts).ToString());
        Console.SetOut(console);
        ReloadStatics();
        Program.Start();
    }

    static int starts;
    static List<(FieldInfo field, object value)> statics;

    /// <summary>
    /// Each start of the player is a new process. Within one test process the game's static fields are put
    /// back to their values from before the first start, as a new process (Unity's domain reload) has them.
    /// </summary>
    static void ReloadStatics()
    {
        if (statics == null)
        {
            statics = new List<(FieldInfo, object)>();
            var game = typeof(Game).Assembly;
            var types = new HashSet<Type>();
            foreach (var t in game.GetTypes())
                for (var b = t; b != null && b.Assembly == game; b = b.BaseType)
                    if (!b.ContainsGenericParameters)
                        types.Add(b);
            foreach (var t in types)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly)
                        statics.Add((f, Fresh(f.GetValue(null))));
            }
        }
        foreach (var (field, value) in statics)
            field.SetValue(null, Fresh(value));
    }

    /// <summary>A copy of a field's first value, so that what the game changes in it is not kept.</summary>
    static object Fresh(object value)
    {
        if (value == null || value is string || value.GetType().IsValueType || value is UnityEngine.Object)
            return value;
        if (value is Array array)
            return array.Clone();
        var type = value.GetType();
        if (type.GetConstructor(new[] { type }) is ConstructorInfo copy)
            return copy.Invoke(new[] { value });
        if (value is System.Collections.IEnumerable && type.IsGenericType && type.GetConstructor(new[] { typeof(IEnumerable<>).MakeGenericType(type.GetGenericArguments()[0]) }) is ConstructorInfo fill)
            return fill.Invoke(new[] { value });
        return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(null) ?? value;
    }

    /// <summary>Runs device commands; returns what they printed.</summary>
    public string Do(params string[] commands)
    {
        var o = new StringWriter();
        foreach (var c in commands)
            Device.Execute(c, o);
        return o.ToString();
    }

    public string Screen() => Do("screen");

    /// <summary>Everything the game and the stand-ins printed so far.</summary>
    public string Log => console.ToString();

    /// <summary>The same save folder, started again: the player run a second time.</summary>
    public Play Restart(string cloud = null) => new Play(Dir, cloud ?? Environment.GetEnvironmentVariable("CLOUD_SAVE_PATH"));

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
}
