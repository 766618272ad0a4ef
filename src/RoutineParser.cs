using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads routine files. A routine has one instruction a line: a command word (letters, digits,
/// '_'), then the rest of the line as its parameters, for example
/// <code>
/// Dialogue Commander: Build a tower on the platform.
/// Tap Alien.TerranPlatform[0]
/// Wait Alien.TerranTower.Count > 0
/// </code>
/// A line that does not start with a word, such as a blank line or one starting with "//", is
/// skipped.
/// </summary>
public static class RoutineParser
{
    /// <summary>
    /// Returns a new routine each time, so every execution has its own instructions. A null asset
    /// gives null.
    /// </summary>
    public static Routine LoadRoutine(TextAsset asset)
    {
        if (asset == null)
            return null;

        string text = asset.text;
        var instructions = new List<Instruction>();
        int start = 0;
        while (start < text.Length)
        {
            int end = TextParser.ParseUntilNewLine(text, start);
            var line = new TextParser(text, start, end, true, string.Empty);
            string command = line.TakeWord();
            if (command.Length > 0)
                instructions.Add(new Instruction(command, line.TakeString().TrimEnd()));

            start = end + 1;
        }

        return new Routine(instructions.ToArray());
    }
}
