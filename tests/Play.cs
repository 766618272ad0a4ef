using System;
using System.IO;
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
        Console.SetOut(console);
        Program.Start();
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
