// Stand-in for UnityEngine: the Engine loop (stand-in only, drives messages, time and deferred destroys), Time and Debug (plain re-implementation for running without Unity).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        private static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();
        private static readonly string[] messageNames = { "Awake", "Start", "Update", "FixedUpdate", "LateUpdate", "OnDestroy" };
        private const int AwakeMsg = 0, StartMsg = 1, UpdateMsg = 2, FixedUpdateMsg = 3, LateUpdateMsg = 4, OnDestroyMsg = 5;
        internal static bool inFixedStep;
        internal static bool dirty;
        internal static int building;

        // Raised at the end of Reset so other stand-in parts can clear their statics.
        public static event Action Resetting;

        // One fixed step, then one frame, then the deferred destroys.
        public static void Step()
        {
            // Unity runs as many fixed steps per frame as elapsed real time calls for, and its
            // frame delta follows the clock. Here every Step is exactly one fixed step followed by
            // one frame, and both last fixedDeltaTime.
            float dt = Time.fixedDeltaTime;
            Time.fixedTimeD += dt;
            inFixedStep = true;
            try
            {
                RunStarts();
                Dispatch(FixedUpdateMsg);
            }
            finally
            {
                inFixedStep = false;
            }
            Time.timeD += dt;
            Time.frameDelta = dt;
            RunStarts();
            Dispatch(UpdateMsg);
            Dispatch(LateUpdateMsg);
            FlushDestroys();
        }

        public static void Run(float seconds)
        {
            int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++)
            {
                Step();
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go && !go.isAsset && go.transform.parentTransform == null)
                {
                    Object.DestroyNow(go);
                }
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (go && !go.isAsset)
                {
                    Object.DestroyNow(go);
                }
            }
            pendingDestroys.Clear();
            Compact();
            Time.timeD = 0;
            Time.fixedTimeD = 0;
            Time.fixedDeltaTime = 0.02f;
            Time.frameDelta = 0.02f;
            Time.timeScale = 1f;
            Resetting?.Invoke();
        }

        internal static void DeferDestroy(Object obj, float delay)
        {
            if ((object)obj != null)
            {
                pendingDestroys.Add((obj, Time.timeD + delay));
            }
        }

        private static void FlushDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = new List<Object>();
                for (int i = pendingDestroys.Count - 1; i >= 0; i--)
                {
                    if (pendingDestroys[i].due <= Time.timeD + 1e-6)
                    {
                        due.Insert(0, pendingDestroys[i].obj);
                        pendingDestroys.RemoveAt(i);
                    }
                }
                if (due.Count == 0)
                {
                    break;
                }
                foreach (Object o in due)
                {
                    Object.DestroyNow(o);
                }
            }
            Compact();
        }

        private static void Compact()
        {
            if (dirty)
            {
                dirty = false;
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
        }

        private static bool Eligible(MonoBehaviour b)
        {
            return !b.destroyed && b.gameObject.activeInHierarchy && !b.gameObject.isAsset;
        }

        internal static void TryAwake(MonoBehaviour b)
        {
            if (building == 0 && !b.awoken && Eligible(b))
            {
                b.awoken = true;
                Invoke(b, AwakeMsg);
            }
        }

        // Awake every not yet awoken behaviour of an active scene hierarchy, after collecting them all.
        internal static void AwakeTree(GameObject root)
        {
            if (building > 0 || !root.activeInHierarchy || root.isAsset)
            {
                return;
            }
            var list = new List<MonoBehaviour>();
            Collect(root, list);
            foreach (MonoBehaviour b in list)
            {
                TryAwake(b);
            }
        }

        private static void Collect(GameObject go, List<MonoBehaviour> into)
        {
            if (!go.activeFlag)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour mb && !mb.awoken)
                {
                    into.Add(mb);
                }
            }
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, into);
            }
        }

        internal static void CallOnDestroy(MonoBehaviour b)
        {
            if (b.awoken && !b.destroyed && !b.gameObject.isAsset)
            {
                b.awoken = false;
                Invoke(b, OnDestroyMsg);
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.awoken && !b.started && b.enabled && Eligible(b))
                {
                    b.started = true;
                    Invoke(b, StartMsg);
                }
            }
        }

        private static void Dispatch(int msg)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && b.enabled && Eligible(b))
                {
                    Invoke(b, msg);
                }
            }
        }

        private static void Invoke(MonoBehaviour b, int msg)
        {
            MethodInfo m = Messages(b.GetType())[msg];
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                Debug.LogError($"{inner.GetType().Name} in {b.GetType().Name}.{messageNames[msg]} on '{b.name}': {inner.Message}\n{inner.StackTrace}");
            }
        }

        private static MethodInfo[] Messages(Type type)
        {
            if (!messageCache.TryGetValue(type, out MethodInfo[] found))
            {
                found = new MethodInfo[messageNames.Length];
                for (int i = 0; i < messageNames.Length; i++)
                {
                    for (Type t = type; found[i] == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        found[i] = t.GetMethod(messageNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                }
                messageCache[type] = found;
            }
            return found;
        }
    }

    public static class Time
    {
        internal static double timeD;
        internal static double fixedTimeD;
        internal static float frameDelta = 0.02f;

        public static float time => (float)timeD;
        public static float fixedTime => (float)fixedTimeD;
        /// <summary>
        /// Unlike Unity, timeScale is stored but never applied here. deltaTime, time and fixedTime
        /// advance at full rate whatever it is set to, whereas in Unity a timeScale of 0 makes
        /// deltaTime 0.
        /// </summary>
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        // Stand-in only: raised with every line written.
        public static event Action<string> Logged;

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("WARNING: ", message);
        public static void LogError(object message) => Write("ERROR: ", message);

        private static void Write(string prefix, object message)
        {
            // Unity files each entry under a log type in its own console and log file. This stub
            // prints one console line with the game time and a text prefix, then raises Logged.
            string line = string.Format(CultureInfo.InvariantCulture, "[{0,6:F2}] {1}{2}", Time.time, prefix, message ?? "Null");
            Console.Out.WriteLine(line);
            Logged?.Invoke(line);
        }
    }
}
