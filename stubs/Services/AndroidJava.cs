// Stand-in for Unity's Android Java bridge (AndroidJavaObject/Class, AndroidJNI): each call is printed and answers a default.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // What this object stands for: a class name, or the call or field that produced it.
        internal string javaName;

        public AndroidJavaObject(string className, params object[] args)
        {
            javaName = className;
            AndroidBridge.Print("new " + className + "(" + AndroidBridge.Args(args) + ")");
        }

        internal AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) { Invoke("Call", methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Invoke<T>("Call", methodName, args); }
        public void CallStatic(string methodName, params object[] args) { Invoke("CallStatic", methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Invoke<T>("CallStatic", methodName, args); }

        public T Get<T>(string fieldName) { return Field<T>("Get", fieldName); }
        public T GetStatic<T>(string fieldName) { return Field<T>("GetStatic", fieldName); }

        /// <summary>
        /// Always IntPtr.Zero here, where Unity gives the object's JNI reference; no Java object
        /// exists behind this class.
        /// </summary>
        public IntPtr GetRawObject() { return IntPtr.Zero; }

        /// <summary>
        /// Nothing is released here; in Unity this frees the Java reference.
        /// </summary>
        public void Dispose() { }

        private void Invoke(string kind, string methodName, object[] args)
        {
            AndroidBridge.Print(javaName + "." + kind + "(\"" + methodName + "\"" + (args != null && args.Length > 0 ? ", " + AndroidBridge.Args(args) : "") + ")");
        }

        private T Invoke<T>(string kind, string methodName, object[] args)
        {
            AndroidBridge.Print(javaName + "." + kind + "<" + typeof(T).Name + ">(\"" + methodName + "\"" + (args != null && args.Length > 0 ? ", " + AndroidBridge.Args(args) : "") + ")");
            return AndroidBridge.Result<T>(javaName + "." + methodName + "()");
        }

        private T Field<T>(string kind, string fieldName)
        {
            AndroidBridge.Print(javaName + "." + kind + "<" + typeof(T).Name + ">(\"" + fieldName + "\")");
            return AndroidBridge.Result<T>(javaName + "." + fieldName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            javaName = className;
            AndroidBridge.Print("class " + className);
        }

        internal AndroidJavaClass() { }
    }

#pragma warning disable CS8981 // Unity's own lower-case name
    public struct jvalue
    {
    }
#pragma warning restore CS8981

    public static class AndroidJNI
    {
        /// <summary>
        /// Every JNI call in this class and in AndroidJNIHelper gives IntPtr.Zero or null, where
        /// Unity returns live JNI handles and the Java method's string.
        /// </summary>
        public static IntPtr FindClass(string name)
        {
            AndroidBridge.Print("AndroidJNI.FindClass(\"" + name + "\")");
            return IntPtr.Zero;
        }

        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            AndroidBridge.Print("AndroidJNI.CallObjectMethod(" + obj + ", " + methodID + ")");
            return IntPtr.Zero;
        }

        public static string CallStringMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            AndroidBridge.Print("AndroidJNI.CallStringMethod(" + obj + ", " + methodID + ")");
            return null;
        }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
        {
            AndroidBridge.Print("AndroidJNIHelper.GetMethodID(" + javaClass + ", \"" + methodName + "\", \"" + signature + "\")");
            return IntPtr.Zero;
        }
    }

    internal static class AndroidBridge
    {
        internal static void Print(string line) { Console.Out.WriteLine("[Android] " + line); }

        internal static string Args(object[] args)
        {
            if (args == null)
                return "";
            return string.Join(", ", args.Select(a => a is string ? "\"" + a + "\"" : Convert.ToString(a ?? "null", CultureInfo.InvariantCulture)));
        }

        // A Java object result stands for itself so calls can chain on it; anything else is a default.
        internal static T Result<T>(string javaName)
        {
            if (typeof(T) == typeof(AndroidJavaClass))
                return (T)(object)new AndroidJavaClass { javaName = javaName };
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject { javaName = javaName };
            return default(T);
        }
    }
}
