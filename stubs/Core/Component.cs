// Stand-in for the Unity engine: Component (gameObject, transform, the GetComponent family, SendMessage).

namespace UnityEngine
{
    /// <summary>
    /// Forwards component lookups to its object; SendMessage calls the method on each script there
    /// not yet destroyed, logging an error if none has it.
    /// </summary>
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        /// <summary>Calls the parameterless method of that name (any visibility) on every script of this object.</summary>
        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                var m = Engine.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                received = true;
                Engine.Invoke(mb, m);
            }
            if (!received)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
