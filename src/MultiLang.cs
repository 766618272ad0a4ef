/*
 * Holds one text per supported language and converts to a string in the player's language. The
 * language id is worked out once, on the first conversion, and kept in the static RegionId. Next
 * steps through the ids to cycle the displayed language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

[Serializable]
public struct MultiLang
{
    public string English;
    public string Chinese;
    public string French;
    public string German;
    public string Japanese;
    public string Korean;
    public string Polish;
    public string Russian;

    public static int RegionId = -1;

    static Dictionary<string, int> rs;

    /// <summary>
    /// The ids follow this switch order, not the field order, and IsoLangToId must give the same
    /// numbers.
    /// </summary>
    static int UnityLangToId(UnityEngine.SystemLanguage unityLang)
    {
        switch (unityLang)
        {
            case UnityEngine.SystemLanguage.English: return 0;
            case UnityEngine.SystemLanguage.ChineseSimplified: case UnityEngine.SystemLanguage.ChineseTraditional: case UnityEngine.SystemLanguage.Chinese: return 1;
            case UnityEngine.SystemLanguage.Polish: return 2;
            case UnityEngine.SystemLanguage.Russian: return 3;
            case UnityEngine.SystemLanguage.Japanese: return 4;
            case UnityEngine.SystemLanguage.French: return 5;
            case UnityEngine.SystemLanguage.German: return 6;
            case UnityEngine.SystemLanguage.Korean: return 7;
        }
        return -1;
    }

    static int IsoLangToId(string isoCode)
    {
        switch (isoCode)
        {
            case "en": return 0;
            case "zh": return 1;
            case "pl": return 2;
            case "ru": return 3;
            case "ja": return 4;
            case "fr": return 5;
            case "de": return 6;
            case "ko": return 7;
        }
        return -1;
    }

    public static implicit operator string(MultiLang l)
    {
        // Detection tries Unity's system language first, then the UI culture, then the current
        // culture, and finally settles on English (0).
        if (RegionId == -1)
        {
            RegionId = UnityLangToId(UnityEngine.Application.systemLanguage);
            if (RegionId == -1)
                RegionId = IsoLangToId(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            if (RegionId == -1)
                RegionId = IsoLangToId(CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            if (RegionId == -1)
                RegionId = 0;
        }

        string ret = null;

        switch (RegionId)
        {
            // The default label sends any id outside 0..7 to English.
            case 0: default: ret = l.English; break;
            case 1: ret = l.Chinese; break;
            case 2: ret = l.Polish; break;
            case 3: ret = l.Russian; break;
            case 4: ret = l.Japanese; break;
            case 5: ret = l.French; break;
            case 6: ret = l.German; break;
            case 7: ret = l.Korean; break;
        }

        // A missing or empty translation shows the English text instead.
        if (string.IsNullOrEmpty(ret))
            ret = l.English;

        return ret;
    }

    public static void Next()
    {
        // Cycles through 0 to 7. If called before any conversion, RegionId -1 steps to 0
        // (English), so automatic detection never runs.
        RegionId = (RegionId + 1) % 8;
    }
}
