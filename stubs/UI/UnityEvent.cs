// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T>) with listeners that are invoked.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A serialized listener: a target object and a method name, as the scene file holds it. Instantiate points the
    // target at the clone, as Unity does for listeners wired in the editor.
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> runtime;

        // Stand-in only: the editor's "wire in the inspector". The listener must be a method of a UnityEngine.Object.
        protected void AddPersistent(Delegate call)
        {
            var target = call.Target as Object;
            if ((object)target == null)
                throw new ArgumentException("a persistent listener must be a method of a UnityEngine.Object");
            if (m_Calls == null) m_Calls = new List<PersistentCall>();
            m_Calls.Add(new PersistentCall { target = target, methodName = call.Method.Name });
        }

        protected void Add(Delegate call)
        {
            if (runtime == null) runtime = new List<Delegate>();
            runtime.Add(call);
        }

        // The persistent listeners first, then the added ones, as in Unity.
        protected void InvokeAll(Type[] types, object[] args, Action<Delegate> callAdded)
        {
            if (m_Calls != null)
            {
                foreach (var c in m_Calls.ToArray())
                {
                    if (c.target == null) continue;
                    MethodInfo m = null;
                    for (var t = c.target.GetType(); m == null && t != null; t = t.BaseType)
                        m = t.GetMethod(c.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
                    if (m != null) m.Invoke(c.target, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
            }
            if (runtime != null)
                foreach (var d in runtime.ToArray())
                    callAdded(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void AddPersistentListener(UnityAction call) { AddPersistent(call); }
        public void Invoke() { InvokeAll(Type.EmptyTypes, new object[0], d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call); }
        public void Invoke(T0 arg0) { InvokeAll(new[] { typeof(T0) }, new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
    }
}
