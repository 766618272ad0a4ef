using UnityEngine;

/// <summary>
/// A scene component of which one instance is live at a time. Instance finds it on first use and
/// again after it was destroyed, so it does not depend on the subclass's own Awake. It is null
/// while no such component is active, for example before its scene has loaded.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<T>();
            return instance;
        }
    }
}
