/*
 * Loads a named scene additively on demand and reports whether the singleton root Instance exists
 * yet. The load state is held in static fields, which C# keeps separately for each closed type
 * such as SceneRoot<SR_AlienHome>. Callers poll Require until it returns true and then use
 * GetInstance.
 */
using UnityEngine;

public class SceneRoot<T> : Singleton<SceneRoot<T>> where T : class
{
    static AsyncOperation loadOp = null;
    static float loadTime = 0f;
    static int loadCount = 0;

    protected static bool Require(string name, ref bool _attemptedLoad)
    {
        if (Instance != null)
        {
            return true;
        }

        // A load that finished without producing an Instance is cleared for retry once 5 seconds
        // have passed, as long as fewer than 10 attempts have been made.
        if (loadOp != null && loadOp.isDone && Instance == null && Time.time - loadTime > 5 && loadCount < 10)
        {
            loadOp = null;
        }

        if (loadOp == null)
        {
            if (!UnityEngine.SceneManagement.SceneManager.GetSceneByName(name).isLoaded)
            {
                loadOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            }

            // The time and attempt count are recorded even when the scene was already loaded and
            // no new operation starts.
            loadTime = Time.time;
            ++loadCount;
            return Instance != null;
        }

        return Instance != null;
    }

    protected static T GetInstance(string name)
    {
        var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(name);
        if (!scene.isLoaded)
            return null;
        return (T)(object)Instance;
    }
}
