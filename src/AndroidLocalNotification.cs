/*
 * Schedules, repeats and cancels Android local notifications by calling static methods of a Java
 * notification manager through Unity's JNI bridge. Each public method opens the Java class by
 * name, makes one static call with a positional argument array, and disposes the handle when the
 * method returns. Delays and timeouts come in as seconds and are sent as milliseconds. The
 * background colour is packed into one RGB integer. The static constructor reads the device SDK
 * level once, before any member is first used.
 */
using UnityEngine;
using System;

internal class AndroidLocalNotification {

    #region Variables

    /// <summary>
    /// Cast to int and sent as the second-to-last argument of SetNotification, where the Java side
    /// interprets it.
    /// </summary>
    public enum NotificationExecuteMode {
        Inexact = 0,
        Exact = 1,
        ExactAndAllowWhileIdle = 2,
    }

    /// <summary>
    /// Stays 0 until the static constructor stores the device SDK level.
    /// </summary>
    public static int AndroidVersion = 0;
    private const string fullClassName = "com.alvelin.unity.unitynotifications.UnityNotificationManager";
    private const string mainActivityClassName = "com.unity3d.player.UnityPlayerActivity";
    #endregion

    #region Unity Methods

    static AndroidLocalNotification() {
        using (AndroidJavaClass verClass = new AndroidJavaClass("android.os.Build$VERSION")) {
            AndroidVersion = verClass.GetStatic<int>("SDK_INT");
        }
    }

    #endregion

    /// <summary>
    /// Always true, so the early-return guards below never fire.
    /// </summary>
    public static bool EnableNotifications { get { return true; } }

    public static void SendNotification(int id, TimeSpan delay, string title, string message) {
        // The cast drops fractional seconds, so 90.7 s becomes 90. Sound and lights are on,
        // vibration is off, and there is no big icon.
        SendNotification(id, (int)delay.TotalSeconds, title, message, new Color(0.25f, 0.25f, 0.4f), true, false, true, string.Empty);
    }

    public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor,
        bool sound = true, bool vibrate = false, bool lights = true, string bigIcon = "", NotificationExecuteMode executeMode = NotificationExecuteMode.Inexact) {

        if (!EnableNotifications) { return; }
        using var jc = new AndroidJavaClass(fullClassName);
        if (jc != null) {
            // Arguments are positional and must match the Java signature; the message is passed
            // twice. The colour is packed as r*65536 + g*256 + b and alpha is dropped, so
            // (255,128,0) gives 16744448. A 60 s delay is sent as 60000 ms.
            int result = jc.CallStatic<int>("SetNotification", new object[] {
            id, delay * 1000,
            title, message, message,
            sound?1:0, vibrate?1:0, lights?1:0, bigIcon, "notify_icon_small", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b,
            (int)executeMode, mainActivityClassName});
            Debug.Log("Setting notification " + id + " in Android; result is " + result);
        }
    }

    public static void SendRepeatingNotification(int id, long delay, long timeout, string title, string message, Color32 bgColor,
        bool sound = true, bool vibrate = false, bool lights = true, string bigIcon = "") {
        if (!EnableNotifications) { return; }
        using var jc = new AndroidJavaClass(fullClassName);

        if (jc != null) {
            // Unlike SetNotification, this call has no execute mode and no returned result. The
            // timeout is also sent in milliseconds and follows the two message arguments.
            jc.CallStatic("SetRepeatingNotification", new object[] {
            id, delay * 1000,
            title, message, message,
            timeout * 1000, sound?1:0, vibrate?1:0, lights?1:0, bigIcon, "notify_icon_small", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b,
            mainActivityClassName});
        }
    }

    public static void CancelNotification(int id) {
        if (!EnableNotifications) { return; }
        using var jc = new AndroidJavaClass(fullClassName);
        if (jc != null) {
            jc.CallStatic("CancelNotification", new object[] { id });
        }
    }

    public static void CancelAllNotifications() {
        if (!EnableNotifications) { return; }
        using var jc = new AndroidJavaClass(fullClassName);
        if (jc != null) {
            jc.CallStatic("CancelAll", new object[] { });
        }
    }
}
