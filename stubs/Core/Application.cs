// Stand-in for the Unity engine: Application, Screen, SystemInfo and their enums (an Android phone, 1080x1920).
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string dataPath;

        /// <summary>Env var PERSISTENT_DATA_PATH if set, else LocalApplicationData/idle-td; re-read at Engine.Reset.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null) Refresh();
                return dataPath;
            }
        }

        internal static void Refresh()
        {
            string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(p))
                p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "idle-td");
            dataPath = Path.GetFullPath(p);
            Directory.CreateDirectory(dataPath);
            hasQuit = false;
        }

        /// <summary>Set by Quit: the player ends after the command that quit.</summary>
        internal static bool hasQuit;

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Only stored in this stub; in Unity, setting it also changes the frame rate the player
        /// aims for.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                // Languages not listed here give Unknown in this stub, while Unity reports many
                // more, such as Spanish.
                switch (c.TwoLetterISOLanguageName)
                {
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "pl": return SystemLanguage.Polish;
                    case "ru": return SystemLanguage.Russian;
                    case "zh":
                        string n = c.Name;
                        return n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") || n.EndsWith("MO")
                            ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        /// <summary>
        /// Prints the address, where Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("[URL] " + url);
        public static void Quit()
        {
            Console.Out.WriteLine("[Application] Quit");
            hasQuit = true;
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in Android phone";
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Korean = 23,
        Polish = 27,
        Russian = 30,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public enum KeyCode
    {
        Escape = 27,
        LeftShift = 304
    }
}
