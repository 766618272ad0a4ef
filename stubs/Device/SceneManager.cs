// Stand-in for the Unity engine: UnityEngine.SceneManagement (the build's scene list, single and additive loads) and AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int handle; // build index + 1; 0 is no scene

        internal Scene(int buildIndex) { handle = buildIndex + 1; }

        public bool isLoaded { get { return handle > 0 && SceneManager.loaded.Contains(handle - 1); } }
    }

    public static class SceneManager
    {
        internal static (string name, Action create)[] build = new (string, Action)[0];
        internal static readonly List<int> loaded = new List<int>();
        static readonly List<KeyValuePair<AsyncOperation, Action>> pending = new List<KeyValuePair<AsyncOperation, Action>>();

        // Stand-in only: the build's scene list, each scene's name and the method that creates its objects.
        public static void SetBuildScenes(params (string name, Action create)[] scenes)
        {
            build = scenes;
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(IndexOf(name));
        }

        // Single. Outside a frame at once; inside one (or a tap's handlers), when the next frame begins (the end of
        // this one, for the game).
        public static void LoadScene(int sceneBuildIndex)
        {
            if (!Check(sceneBuildIndex, "" + sceneBuildIndex)) return;
            if (Engine.InFrame || Device.Sending) Queue(sceneBuildIndex, LoadSceneMode.Single, new AsyncOperation());
            else Load(sceneBuildIndex, LoadSceneMode.Single);
        }

        // Done when the next frame begins.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = IndexOf(sceneName);
            if (!Check(index, sceneName)) return null;
            var op = new AsyncOperation();
            Queue(index, mode, op);
            return op;
        }

        // The frame loop, after Time advances: the loads asked for before this frame.
        internal static void BeginFrame()
        {
            var due = pending.ToArray();
            pending.Clear();
            foreach (var p in due)
            {
                p.Value();
                p.Key.isDone = true;
            }
        }

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
        }

        static void Queue(int index, LoadSceneMode mode, AsyncOperation op)
        {
            pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Load(index, mode)));
        }

        // Single: every object of the loaded scenes goes (but DontDestroyOnLoad ones), then the scene is built.
        static void Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Engine.UnloadScenes();
                loaded.Clear();
                Time.levelLoadTime = Time.now;
            }
            loaded.Add(index);
            Engine.BeginLoad(build[index].name);
            try { build[index].create(); }
            finally { Engine.EndLoad(); }
        }

        static int IndexOf(string name)
        {
            return Array.FindIndex(build, s => s.name == name);
        }

        static bool Check(int index, string scene)
        {
            if (index >= 0 && index < build.Length) return true;
            Debug.LogError("Scene '" + scene + "' couldn't be loaded because it is not in the build's scene list");
            return false;
        }
    }
}
