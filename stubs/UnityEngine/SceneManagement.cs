// Stand-in for the Unity engine: SceneManager keeping the names of the loaded scenes (scene contents are built in code).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int handle;

        public string name { get; internal set; }

        public bool IsValid()
        {
            return handle != 0;
        }

        // The objects of this engine are not split by scene: every root object of the game.
        public GameObject[] GetRootGameObjects()
        {
            return GameObject.roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }

        public override bool Equals(object other)
        {
            return other is Scene s && s.handle == handle;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<(AsyncOperation op, Action apply, int frame)> pending = new List<(AsyncOperation, Action, int)>();
        static Scene active;
        static int nextHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static Scene GetSceneByName(string name)
        {
            return loaded.Find(s => s.name == name);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // This stub loads the scene at once, while Unity completes a LoadScene call only in
            // the next frame.
            Load(sceneName, mode);
        }

        // Done on the next frame: the scene is added (Additive, replacing one of the same name) or replaces all (Single).
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add((op, () => Load(sceneName, mode), Time.frameCount));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            pending.Add((op, () =>
            {
                loaded.Remove(scene);
                if (active == scene) active = loaded.Count > 0 ? loaded[0] : default;
            }, Time.frameCount));
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            var scene = new Scene { handle = nextHandle++, name = sceneName };
            if (mode == LoadSceneMode.Single) loaded.Clear();
            else loaded.RemoveAll(s => s.name == sceneName);
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || !active.IsValid() || active.name == sceneName) active = scene;
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void Progress()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.frame >= Time.frameCount) continue;
                pending.Remove(p);
                try
                {
                    p.apply();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                p.op.done = true;
            }
        }
    }
}
