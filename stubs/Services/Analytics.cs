// Stand-in for Unity Analytics (events printed to the console) and Unity Remote Settings (no remote values: the caller's default).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + Convert.ToString(p.Value ?? "null", CultureInfo.InvariantCulture)));
            Console.Out.WriteLine("[Analytics] " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine
{
    // No remote configuration is fetched here, so each value is the default the caller gives. Updated is
    // never raised: the values never change, and every subscriber in the game also applies them itself
    // when it subscribes.
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;

        public static int GetInt(string key, int defaultValue) { return defaultValue; }
        public static string GetString(string key, string defaultValue) { return defaultValue; }
    }
}
