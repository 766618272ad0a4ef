using UnityEngine;

public static class DisplayMetricsAndroid {
    private static float density;

    /// <summary>
    /// Pixels per dp: Android's DisplayMetrics.density, read once through the current activity.
    /// When Java gives nothing it is Screen.dpi over Android's 160 dpi baseline; other platforms
    /// give 1.
    /// </summary>
    public static float Density {
        get {
            if (density <= 0)
                density = Application.platform == RuntimePlatform.Android ? ReadDensity() : 1f;
            return density;
        }
    }

    private static float ReadDensity() {
        float value = 0f;
        try {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                    using (AndroidJavaObject resources = currentActivity.Call<AndroidJavaObject>("getResources")) {
                        using (AndroidJavaObject metrics = resources.Call<AndroidJavaObject>("getDisplayMetrics")) {
                            value = metrics.Get<float>("density");
                        }
                    }
                }
            }
        } catch (System.Exception e) {
            Debug.Log(e.ToString());
        }
        return value > 0 ? value : Screen.dpi / 160f;
    }
}
