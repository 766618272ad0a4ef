using System;
using System.Collections.Generic;
using UnityEngine;

public struct TextParser
{
    #region Variables

    public readonly string String;
    public readonly bool AutoSkipWhitespace;
    /// <summary>
    /// Exclusive end of the range read; it can lie before the end of String.
    /// </summary>
    public readonly int End;
    public readonly string SkipCharacters;

    public int I;

    #endregion Variables

    #region Constructors

    /// <summary>
    /// An end below 0 means str.Length; whitespace at start is not skipped here.
    /// </summary>
    public TextParser(string str, int start = 0, int end = -1, bool skipWS = true, string skipChars = "")
    {
        String = str;
        I = start;
        End = end >= 0 ? end : str.Length;
        AutoSkipWhitespace = skipWS;
        SkipCharacters = skipChars;
    }

    #endregion Constructors

    #region Properties

    public int Length { get { return End - I; } }

    public bool IsAtEnd { get { return I >= End; } }

    #endregion Properties

    #region Move positon around

    private void DoWS()
    {
        if (AutoSkipWhitespace || SkipCharacters.Length > 0)
        {
            while (I < End && (char.IsWhiteSpace(String[I]) || SkipCharacters.IndexOf(String[I]) >= 0))
                I++;
        }
    }

    /// <summary>
    /// Relative to I, so this[0] is the current character; End is not checked.
    /// </summary>
    public char this[int index] { get { return String[I + index]; } }

    #endregion Move positon around

    #region Take/Peek/Match string/char value

    /// <summary>
    /// Returns the start og the match, but puts I at the end of it.
    /// </summary>
    Vector2Int GetIndexUntil(string marker, bool skipMarker = true)
    {
        if (String == null || I == End)
        {
            return new Vector2Int(I, 0);
        }

        int start = I;
        while (I < End)
        {
            if (PeekMatch(marker))
                break;
            I++;
        }
        Vector2Int res = new Vector2Int(start, I - start);
        if (skipMarker && I < End)
            I += marker.Length;
        DoWS();
        return res;
    }

    public KeyValuePair<string, string> TakeOption()
    {
        int nameStart = I;
        int valueStart = -1;
        while (I < End)
        {
            if (valueStart == -1 && PeekMatch(":"))
                valueStart = I;
            if (PeekMatch(","))
                break;
            else
                I++;
        }
        int valEnd = I;
        if (I < End) I++;
        DoWS();

        if (valueStart >= 0)
        {
            return new KeyValuePair<string, string>(String.Substring(nameStart, valueStart - nameStart), String.Substring(valueStart + 1, valEnd - (valueStart + 1)));
        }
        else
        {
            return new KeyValuePair<string, string>(null, String.Substring(nameStart, valEnd - nameStart));
        }
    }

    public string TakeUntil(string marker, bool skipMarker = true)
    {
        Vector2Int span = GetIndexUntil(marker, skipMarker);
        return span.y == 0 ? null : String.Substring(span.x, span.y);
    }

    /// <summary>
    /// Clipped to End and skips no whitespace; PeekString reads the same without moving.
    /// </summary>
    public string TakeString(int maxLength = int.MaxValue)
    {
        int trueLength = Mathf.Min(End - I, maxLength);

        string res = String.Substring(I, trueLength);
        I += trueLength;
        return res;
    }

    public string PeekString(int maxLength = int.MaxValue)
    {
        int trueLength = Mathf.Min(End - I, maxLength);

        return String.Substring(I, trueLength);
    }

    public char TakeChar()
    {
        DoWS();
        char c = String[I++];
        DoWS();
        return c;
    }

    /// <summary>
    /// Letters, digits and underscores; an empty string when none are at I.
    /// </summary>
    public string TakeWord()
    {
        DoWS();
        int start = I;
        while (I < End && (char.IsLetterOrDigit(String[I]) || String[I] == '_'))
            I++;
        string res = String.Substring(start, I - start);
        DoWS();
        return res;
    }

    /// <summary>
    /// Meant to mirror JSON parsing abilities of key/values for objects or arrays,
    /// though also keeps everything without quotes, e.g. `x15.5`
    /// </summary>
    public string TakeItem()
    {
        DoWS();
        if (IsAtEnd)
            return string.Empty;

        char c = String[I];
        if (c == '"' || c == '[' || c == '(' || c == '{')
        {
            int ie = c == '"' ? ParseString(String, I) : ParseBrackets(String, I);
            string res = String.Substring(I + 1, ie - I - 1);
            I = Mathf.Min(ie + 1, End);
            DoWS();
            return res;
        }
        else
        {
            return TakeWord();
        }
    }

    public int TakeArr(string name)
    {
        if (!Match(name)) // Not found
            return -2;
        if (!Match("[")) // Not array
            return -1;
        int n = 0;
        while (!IsAtEnd && this[0] != ']')
        {
            n = n * 10 + (this[0] - '0');
            I++;
        }
        if (!Match("]"))
            Debug.LogError("Expected ']': " + String);
        return n;
    }

    /// <summary>
    /// Gives a parser over the text before marker while this one moves past it; the child shares
    /// String and AutoSkipWhitespace but has no SkipCharacters.
    /// </summary>
    public TextParser CreateSubUntil(string marker, bool skipMarker = true)
    {
        var loc = GetIndexUntil(marker, skipMarker);
        return new TextParser(String, loc.x, loc.x + loc.y, AutoSkipWhitespace, string.Empty);
    }

    #endregion Take/Peek/Match string/char value

    #region Take/Peek/Match string/char value

    public int TakeInt(int defaultValue = 0) { int? res = ReadInt(String, ref I, End); DoWS(); return res ?? defaultValue; }

    public float TakeFloat(float defaultValue = 0) { float? res = ReadFloat(String, ref I, End); DoWS(); return res ?? defaultValue; }

    /// <summary>
    /// Defaults to defaultValue if "not one of true/1/yes/false/0/no, all case-insensitive".
    /// </summary>
    public bool TakeBool(bool defaultValue = false) { bool? res = ReadBool(String, ref I, End); DoWS(); return res ?? defaultValue; }

    /// <summary>
    /// Takes first matching value, case-senstive, and returns it or null.
    /// </summary>
    public string TakeOption(string[] matches)
    {
        // Options are tried in array order, so a longer one must come before any prefix of it:
        // with ["a", "ab"] on "abc", "a" wins.
        for (int a = 0; a < matches.Length; a++)
            if (Match(matches[a])) return matches[a];
        return null;
    }

    /// <summary>
    /// Parses a pair - `[int],[int]` - into x and y.
    /// Values that are missing or can't be parsed keep those of defaultValue.
    /// </summary>
    public Vector2Int TakeV2Int(Vector2Int defaultValue)
    {
        // Example: "3, 4" gives (3, 4), and "3" alone keeps defaultValue.y. The comma is optional,
        // and whitespace before the first number is not skipped.
        int? val = ReadInt(String, ref I, End);
        if (val.HasValue)
            defaultValue.x = val.Value;
        DoWS();
        Match(',');
        val = ReadInt(String, ref I, End);
        if (val.HasValue)
            defaultValue.y = val.Value;
        DoWS();
        return defaultValue;
    }

    /// <summary>
    /// Returns true if the next character matches, without moving the index.
    /// </summary>
    public bool PeekMatch(char match)
    {
        if (End - I < 1)
            return false;
        return String[I] == match;
    }

    /// <summary>
    /// Returns true if the following text exactly matches, without moving the index.
    /// Case-sensitive.
    /// </summary>
    public bool PeekMatch(string match)
    {
        // Bounded by End, so a match running past End fails even when String goes on.
        if ((End - I) < match.Length)
            return false;
        return string.CompareOrdinal(String, I, match, 0, match.Length) == 0;
    }

    /// <summary>
    /// Returns true + moves index past this character, and trims whitespace around.
    /// </summary>
    public bool Match(char match)
    {
        if (!PeekMatch(match))
            return false;
        I++;
        DoWS();
        return true;
    }

    /// <summary>
    /// Returns true + moves index past this string, and trims whitespace around it.
    /// Returns false without changing index if match is not exactly matched.
    /// Case-sensitive.
    /// </summary>
    public bool Match(string match)
    {
        if (!PeekMatch(match))
            return false;
        I += match.Length;
        DoWS();
        return true;
    }

    /// <summary>
    /// Like Match(string), but also skips an optional trailing 'endWith' character.
    /// </summary>
    public bool MatchExp(string match, char endWith = '.')
    {
        if (!PeekMatch(match))
            return false;
        I += match.Length;
        DoWS();
        Match(endWith);
        return true;
    }

    /// <summary>
    /// Returns index of the first matching string, returns -1 if none are found.
    /// </summary>
    public int Match(string[] matches)
    {
        for (int a = 0; a < matches.Length; a++)
            if (Match(matches[a]))
                return a;
        return -1;
    }

    #endregion Take/Peek/Match string/char value

    #region Static Methods

    public static int ParseUntilNewLine(string str, int start)
    {
        for (int a = start; a < str.Length; a++)
        {
            if (str[a] == '\r' || str[a] == '\n')
                return a;
        }
        return str.Length;
    }

    public static int ParseUntil(string str, int start, string needle)
    {
        for (int a = start; a <= str.Length - needle.Length; a++)
        {
            if (ReadMatch(str, a, needle))
                return a;
        }
        return str.Length;
    }

    /// <summary>
    /// All needles are tried at each position before moving on, so the earliest position wins, then
    /// the first needle in the array.
    /// </summary>
    public static int ParseUntil(string str, int start, string[] needles)
    {
        for (int a = start; a <= str.Length; a++)
        {
            for (int i = 0; i < needles.Length; i++)
            {
                if (ReadMatch(str, a, needles[i]))
                    return a;
            }
        }
        return str.Length;
    }

    public static int ParseWhitespace(string path, int s)
    {
        while (s < path.Length && char.IsWhiteSpace(path[s])) s++;
        return s;
    }

    /// <summary>
    /// Expects s on an opening bracket and returns the index of its closer, or path.Length if
    /// unbalanced. The three kinds share one depth count and are not paired by type; quoted text is
    /// skipped, so brackets inside quotes do not count. Example: "(a[b]c)" from 0 returns 6.
    /// </summary>
    public static int ParseBrackets(string path, int s)
    {
        int depth = 0;
        while (s < path.Length)
        {
            char c = path[s];
            if (c == '(' || c == '[' || c == '{')
            {
                depth++;
            }
            else if (c == ')' || c == ']' || c == '}')
            {
                depth--;
                if (depth == 0)
                    break;
            }
            else if (c == '"')
            {
                // Lands on the closing quote; the s++ below steps past it.
                s = ParseString(path, s);
            }
            s++;
        }
        return s;
    }

    /// <summary>
    /// Expects s on the opening quote; returns the next quote's index, or path.Length if there is
    /// none.
    /// </summary>
    public static int ParseString(string path, int s)
    {
        s = s + 1;
        while (s < path.Length)
        {
            if (path[s] == '"')
                break;
            s++;
        }
        return s;
    }

    public static bool ReadMatch(string str, int index, string needle)
    {
        if (string.CompareOrdinal(str, index, needle, 0, needle.Length) != 0)
            return false;
        return true;
    }

    /// <summary>
    /// Case-insensitive through string.Compare, which uses the current culture.
    /// </summary>
    public static bool ReadMatchNoCase(string str, int index, string needle)
    {
        if (string.Compare(str, index, needle, 0, needle.Length, true) != 0)
            return false;
        return true;
    }

    public static string ReadMatch(string str, int index, string[] needles)
    {
        for (int a = 0; a < needles.Length; a++)
            if (ReadMatch(str, index, needles[a]))
                return needles[a];
        return null;
    }

    public static string ReadMatchNoCase(string str, int index, string[] needles)
    {
        for (int a = 0; a < needles.Length; a++)
            if (ReadMatchNoCase(str, index, needles[a]))
                return needles[a];
        return null;
    }

    public static int ReadInt(string str, int defaultValue = 0)
    {
        int s = 0;
        int? res = ReadInt(str, ref s);
        return res.HasValue ? res.Value : defaultValue;
    }

    public static int? ReadInt(string str, ref int s) { return ReadInt(str, ref s, str.Length); }

    /// <summary>
    /// An optional '-' then decimal digits before end; on success s moves past them, otherwise null
    /// is returned and s is unchanged, so "-" alone fails. Example: "-12x" from 0 gives -12 with s
    /// at 3.
    /// </summary>
    public static int? ReadInt(string str, ref int s, int end)
    {
        int o = s;
        bool neg = o < end && str[o] == '-';
        if (neg) o++;

        int value = 0;
        while (o < end && ((str[o] >= '0' && str[o] <= '9')))
        {
            value = (value * 10) + (str[o] - '0');
            o++;
        }
        if (o <= s + (neg ? 1 : 0))
            return null;
        s = o;
        return value * (neg ? -1 : 1);
    }

    public static float ReadFloat(string str, float defaultValue = 0)
    {
        int s = 0;
        float? res = ReadFloat(str, ref s);
        return res.HasValue ? res.Value : defaultValue;
    }

    public static float? ReadFloat(string str, ref int s) { return ReadFloat(str, ref s, str.Length); }

    /// <summary>
    /// Example: "3.25" builds 3, then adds 0.1*2 and 0.01*5. ".5" reads as 0.5, and "5." as 5 with
    /// s past the dot.
    /// </summary>
    public static float? ReadFloat(string str, ref int s, int end)
    {
        int o = s;
        bool neg = o < end && str[o] == '-';
        if (neg) o++;

        float value = 0;
        while (o < end && ((str[o] >= '0' && str[o] <= '9')))
        {
            value = (value * 10) + (str[o] - '0');
            o++;
        }
        if (o < end && str[o] == '.') // Decimals. Don't allow exponents...
        {
            o++;
            float scale = 0.1f;
            while (o < end && ((str[o] >= '0' && str[o] <= '9')))
            {
                value += scale * (str[o] - '0');
                scale *= 0.1f;
                o++;
            }
        }
        if (o <= s + (neg ? 1 : 0))
            return null;
        s = o;
        return value * (neg ? -1 : 1);
    }

    static readonly string[] _trueValues = new string[] { "true", "1", "yes" };
    static readonly string[] _falseValues = new string[] { "false", "0", "no" };


    public static bool ReadBool(string str, bool defaultValue = false)
    {
        int s = 0;
        bool? res = ReadBool(str, ref s);
        return res.HasValue ? res.Value : defaultValue;
    }

    public static bool? ReadBool(string str, ref int s) { return ReadBool(str, ref s, str.Length); }

    /// <summary>
    /// Cuts str at end so no match can run past it, then tries the true words before the false
    /// words, case-insensitively. Only a prefix is checked, so "10" reads as true and leaves s on
    /// '0'.
    /// </summary>
    public static bool? ReadBool(string str, ref int s, int end)
    {
        str = str.Substring(0, end);
        string match = ReadMatchNoCase(str, s, _trueValues);
        if (match == null)
        {
            match = ReadMatchNoCase(str, s, _falseValues);
            if (match == null)
                return null;
            s += match.Length;
            return false;
        }
        else
        {
            s += match.Length;
            return true;
        }
    }


    #endregion Static Methods
}
