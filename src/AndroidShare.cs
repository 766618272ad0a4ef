/*
 * Builds a text/plain ACTION_SEND intent through Unity's JNI bridge, wraps it in a chooser and
 * starts that chooser from Unity's current activity. Each Java wrapper is released by its using
 * block once the call returns or throws.
 */
using UnityEngine;

public static class AndroidShare {
    /// <summary>
    /// Opens Android's share sheet for a text/plain ACTION_SEND intent. A null chooser title is
    /// allowed. Does nothing on other platforms; a JNI failure is only logged.
    /// </summary>
    public static void ShareText(string subject, string body, string chooser) {
        if (Application.platform != RuntimePlatform.Android)
            return;
        try {
            using (AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent")) {
                using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.SEND")) {
                    // setType and putExtra return the intent itself, so they are called with an
                    // AndroidJavaObject result type.
                    intent.Call<AndroidJavaObject>("setType", "text/plain");
                    intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.SUBJECT", subject);
                    intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", body);
                    using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                        // The chooser is started from the running activity that UnityPlayer
                        // exposes as a static field.
                        using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                            // createChooser is a static Intent method, so it is called on the
                            // class object opened above, not on the intent instance.
                            using (AndroidJavaObject chooserIntent = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, chooser)) {
                                currentActivity.Call("startActivity", chooserIntent);
                            }
                        }
                    }
                }
            }
        } catch (System.Exception e) {
            Debug.Log(e.ToString());
        }
    }
}
