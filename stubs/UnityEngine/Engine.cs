// Stand-in for the Unity engine: the player loop and its synchronization context, input, time,
// screen, logging and random numbers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Stand-in only: the host runs a frame with Step and clears the scene with Reset.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static int frame;
        static LoopContext context = new LoopContext();

        internal static void Attach()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>The components of type T on the objects active in the scene.</summary>
        internal static IEnumerable<T> Active<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>();

        static Behaviour[] Live() => Active<Behaviour>().Where(b => b.awoken && b.enabled).ToArray();

        public static void Step(float deltaTime)
        {
            Attach();
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var b in Live().Where(b => !b.started))
            {
                b.started = true;
                b.Receive("Start", null);
            }
            Physics.Simulate(deltaTime);
            Send("Update");
            foreach (var c in coroutines.ToArray())
                if (!c.Advance()) coroutines.Remove(c);
            Send("LateUpdate");
            if (Input.GetMouseButtonDown(0)) UIElements.UIDocument.Click(Input.mousePosition);
            foreach (var d in destroys.Where(d => d.at <= Time.time).ToArray())
            {
                destroys.Remove(d);
                DestroyNow(d.obj as GameObject);
            }
            context.Run();
            Input.EndFrame();
        }

        static void Send(string message)
        {
            foreach (var b in Live())
                if (b.started && b.isActiveAndEnabled) b.Receive(message, null);
        }

        static void DestroyNow(GameObject root)
        {
            if (root == null) return;
            foreach (var o in root.Tree().ToArray())
            {
                foreach (var c in o.components.Where(c => c.awoken)) c.Receive("OnDestroy", null);
                o.destroyed = true;
                objects.Remove(o);
            }
            root.transform.SetParent(null, false);
        }

        /// <summary>Destroys every object and clears time, input and layers; work posted before is dropped.</summary>
        public static void Reset()
        {
            foreach (var o in objects.Where(o => o.transform.parent == null).ToArray()) DestroyNow(o);
            coroutines.Clear();
            destroys.Clear();
            frame = 0;
            Time.time = Time.deltaTime = 0f;
            Input.EndFrame();
            Input.ReleaseButton(0);
            Input.ReleaseButton(1);
            Input.MoveMouse(Vector2.zero);
            LayerMask.names.Clear();
            context = new LoopContext();
            Attach();
        }

        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            internal void Run()
            {
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out var work); n--)
                {
                    try { work.callback(work.state); }
                    catch (Exception e) { Debug.LogError(e.ToString()); }
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Only three key codes exist here; Unity's KeyCode has a member for every key, with the same
    /// values for Space and E.
    /// </summary>
    public enum KeyCode { None = 0, Space = 32, E = 101 }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly bool[] down = new bool[3], held = new bool[3];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButton(int button) => down[button] || held[button];

        // Stand-in only: the host's input, for the next frame.
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        public static void PressButton(int button) => down[button] = true;

        public static void HoldButton(int button)
        {
            down[button] = !held[button];
            held[button] = true;
        }

        public static void ReleaseButton(int button) => held[button] = false;
        public static void MoveMouse(Vector2 position) => mousePosition = position;
        public static void Scroll(float delta) => mouseScrollDelta = new Vector2(0f, delta);

        internal static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(down);
            mouseScrollDelta = Vector2.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 × 720 here; in Unity these follow the game window.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Application
    {
        /// <summary>
        /// Always true here; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// Lies in [0, 1) here, as NextDouble never returns 1; Unity's Random.value can return 1.
        /// </summary>
        public static float value => (float)random.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }
}
