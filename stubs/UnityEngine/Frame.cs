// Stand-in for the Unity engine: the frame loop (FrameRunner), coroutines and their waits, Time and Input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class FrameRunner
    {
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

        public static event Action OnFrame;

        public static bool QuitRequested { get; internal set; }

        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        public static void Tick()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            if (OnFrame is not null)
            {
                foreach (Action a in OnFrame.GetInvocationList()) Run(a);
            }
            int count = posted.Count;
            for (int i = 0; i < count && posted.TryDequeue(out Action action); i++) Run(action);
            SceneManagement.SceneManager.Progress();
            List<MonoBehaviour> all = Behaviours();
            foreach (MonoBehaviour mb in all)
            {
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    mb.Call("Start");
                }
            }
            foreach (MonoBehaviour mb in all)
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Call("Update");
            }
            RunCoroutines(false);
            foreach (MonoBehaviour mb in all)
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Call("LateUpdate");
            }
            RunCoroutines(true);
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) Object.DestroyNow(o);
            }
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in Behaviours()) mb.Call("OnApplicationPause", paused, typeof(bool));
        }

        public static void SendApplicationFocus(bool focus)
        {
            foreach (MonoBehaviour mb in Behaviours()) mb.Call("OnApplicationFocus", focus, typeof(bool));
        }

        public static void SendApplicationQuit()
        {
            foreach (MonoBehaviour mb in Behaviours()) mb.Call("OnApplicationQuit");
        }

        static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var result = new List<MonoBehaviour>();
            foreach (GameObject root in GameObject.roots.ToArray())
            {
                var list = new List<GameObject>();
                GameObject.Collect(root, list, false);
                foreach (GameObject g in list)
                {
                    foreach (Component c in g.components)
                    {
                        if (c is MonoBehaviour mb && mb.awakened) result.Add(mb);
                    }
                }
            }
            return result;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.Ready(endOfFrame)) co.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;

        public bool isDone
        {
            get { return done; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int waitFrame;
        double waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            this.owner = owner;
            this.root = root;
            stack.Push(root);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (wait)
            {
                case WaitForSeconds _:
                    return Time.Now >= waitUntil;
                case AsyncOperation op:
                    return op.isDone;
                case Coroutine c:
                    return c.done;
                default:
                    return Time.frameCount > waitFrame;
            }
        }

        // Runs the routine up to its next yield; a yielded IEnumerator runs nested, as Unity starts it.
        internal void Step()
        {
            while (!done)
            {
                if (owner.destroyed || owner.go is null || !owner.go.activeInHierarchy)
                {
                    done = true;
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                wait = y;
                waitFrame = Time.frameCount;
                // The wait is timed on the real-time stopwatch, and no time scale applies; in
                // Unity, WaitForSeconds runs on scaled game time.
                if (y is WaitForSeconds w) waitUntil = Time.Now + w.seconds;
                return;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// The clock starts when this class is first used, such as by the first Tick or the first
        /// read of realtimeSinceStartup. Unity counts from the start of the application instead.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double frameStart;

        internal static double Now
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)Now; }
        }

        public static float deltaTime { get; private set; }

        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            double now = Now;
            deltaTime = frameCount == 0 ? 0f : (float)Math.Min(now - frameStart, 1.0 / 3.0);
            frameStart = now;
            frameCount++;
        }
    }

    public static class Input
    {
        static readonly object gate = new object();
        static HashSet<KeyCode> pending = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();
        static HashSet<KeyCode> up = new HashSet<KeyCode>();

        // The keys are down during the next frame and up during the frame after.
        public static void PressKeys(params KeyCode[] keys)
        {
            lock (gate)
            {
                pending.UnionWith(keys);
            }
        }

        internal static void BeginFrame()
        {
            lock (gate)
            {
                up = down;
                down = pending;
                pending = new HashSet<KeyCode>();
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            // This makes the same test as GetKey. In Unity, GetKeyDown is true only on the frame
            // the key was pressed, not on later frames while it stays held.
            return down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return up.Contains(key);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }
}
