/*
 * Finds the app's internal files directory through raw JNI calls. It looks up getFilesDir on
 * ContextWrapper, calls it on Unity's current activity, and then calls getAbsolutePath on the File
 * it gets back. A null path falls back to a fixed package data path. Any exception is logged, and
 * the method returns whatever filesDir held at that point, an empty string unless it was already
 * assigned.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public static class AndroidPath {
    public static string GetInternalPath() {
        string filesDir = string.Empty;
        try {
            IntPtr contextClass = AndroidJNI.FindClass("android/content/ContextWrapper");
            IntPtr getFilesDirMethod = AndroidJNIHelper.GetMethodID(contextClass, "getFilesDir", "()Ljava/io/File;");
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                    // The method ID comes from ContextWrapper, but it is invoked on the activity
                    // object, which inherits from that class.
                    IntPtr fileObj = AndroidJNI.CallObjectMethod(currentActivity.GetRawObject(), getFilesDirMethod, new jvalue[0]);
                    IntPtr fileClass = AndroidJNI.FindClass("java/io/File");
                    IntPtr getAbsolutePathMethod = AndroidJNIHelper.GetMethodID(fileClass, "getAbsolutePath", "()Ljava/lang/String;");
                    filesDir = AndroidJNI.CallStringMethod(fileObj, getAbsolutePathMethod, new jvalue[0]);
                    if (filesDir != null) {
                        Debug.Log("Got internal path: " + filesDir);
                    } else {
                        Debug.Log("Using fallback path");
                        filesDir = "/data/data/com.alvelin.turretfusion/files";
                    }
                }
            }
        } catch (System.Exception e) {
            Debug.Log(e.ToString());
        }
        return filesDir;
    }
}
