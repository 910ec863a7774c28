// Stand-in for the Unity engine's player loop: not Unity. The start (play/) and the tests drive it:
// Frame() runs Start once, then Update, the coroutines and the frame's destroys. The settings
// (GAME_SERVER, GAME_DATA, GAME_PLATFORM, GAME_NETWORK, GAME_VERSION) are public static fields here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Loop
    {
        // Settings, read from the environment once; tests may set them in-process before Reset().
        public static string Server = Env("GAME_SERVER", "");
        public static string DataPath = Env("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-data"));
        public static RuntimePlatform Platform = Enum.TryParse(Env("GAME_PLATFORM", ""), true, out RuntimePlatform p) ? p : RuntimePlatform.WindowsPlayer;
        public static bool NetworkOff = Env("GAME_NETWORK", "on") == "off";
        public static string Version = Env("GAME_VERSION", "1.0");
        public static string ResourcesDir = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static float Step = 1f / 30f;

        public static bool Quit;                                   // set by Application.Quit
        public static List<string> Errors = new List<string>();     // exceptions and SendMessage errors
        public static List<string> Opened = new List<string>();     // addresses given to OpenURL
        public static Action<string> Log = s => Console.Error.WriteLine(s);

        internal static List<GameObject> scene = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<KeyValuePair<double, Object>> destroys = new List<KeyValuePair<double, Object>>();
        internal static List<Action> later = new List<Action>();
        internal static double time;
        internal static int frame;
        internal static int inflight;
        static Stopwatch clock = Stopwatch.StartNew();
        static double lastWall;

        static string Env(string name, string def) { string v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? def : v; }

        // The scene's objects that have no parent, oldest first.
        public static List<GameObject> Roots() { return scene.Where(g => g.Alive && g.transform.parent == null).ToList(); }

        // True while an HTTP request is in flight.
        public static bool Busy { get { return Volatile.Read(ref inflight) > 0; } }

        // Forgets the whole scene and state: objects, behaviours, coroutines, time, PlayerPrefs cache,
        // Input, loaded placeholders, requests in flight, store switches.
        public static void Reset()
        {
            foreach (var r in Net.live.ToList()) r.Cancel();
            scene.Clear(); behaviours.Clear(); coroutines.Clear(); destroys.Clear(); later.Clear();
            time = 0; frame = 0; Quit = false; Errors.Clear(); Opened.Clear();
            PlayerPrefs.data = null; Input.Clear(); Resources.cache.Clear(); Physics2D.hitName = null;
            EventSystems.EventSystem.current = null; RenderTexture.active = null; Random.InitState(0);
            Purchasing.UnityPurchasing.Pay = false; Purchasing.UnityPurchasing.Prices.Clear();
        }

        // One frame of Step seconds. While a request is in flight frames are paced to real time,
        // so game-time time-outs match the clock; otherwise they run as fast as they can.
        public static void Frame()
        {
            if (Busy)
            {
                double wait = lastWall + Step - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            lastWall = clock.Elapsed.TotalSeconds;
            frame++; time += Step;
            var acts = later.ToList(); later.Clear();
            foreach (var a in acts) Try(a);
            foreach (var b in behaviours.ToList())
                if (b && !b.started && b.enabled && b.go.activeInHierarchy) { b.started = true; Call(b, "Start"); }
            foreach (var b in behaviours.ToList())
                if (b && b.started && b.enabled && b.go.activeInHierarchy) Call(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (!c.owner) { c.done = true; continue; }
                if (frame >= c.resumeFrame && Ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            var due = destroys.Where(d => d.Key <= time + 1e-6).ToList();
            destroys.RemoveAll(d => d.Key <= time + 1e-6);
            foreach (var d in due) Try(() => d.Value.DestroyNow());
            behaviours.RemoveAll(b => !b);
            Input.EndFrame();
        }

        // Runs frames for that much game time.
        public static void Run(float seconds)
        {
            double end = time + seconds - 1e-6;
            while (time < end && !Quit) Frame();
        }

        // Runs at least min seconds of game time, then on while a request's reply is not yet seen by
        // the game or a coroutine younger than 4 s is alive (fades, waits, chains of posts), at most
        // max seconds.
        public static void Settle(float min = 2f, float max = 60f)
        {
            double start = time;
            while (!Quit && time - start < max)
            {
                if (time - start >= min && Net.live.Count == 0 && later.Count == 0 && destroys.Count == 0
                    && !coroutines.Any(c => !c.done && time - c.born < 4)) break;
                Frame();
            }
        }

        internal static void Register(MonoBehaviour b) { behaviours.Add(b); }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine { owner = owner, born = time };
            c.stack.Push(routine);
            Advance(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        static bool Ready(Coroutine c)
        {
            if (c.wait is WaitForSeconds) return time >= c.until - 1e-6;
            if (c.wait is Coroutine o) return o.done;
            if (c.wait is AsyncOperation a) return a.isDone;
            return true;
        }

        static void Advance(Coroutine c)
        {
            while (true)
            {
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Error(ex); c.done = true; return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y; c.resumeFrame = frame + 1;
                if (y is WaitForSeconds w) c.until = time + w.seconds;
                return;
            }
        }

        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static void Call(MonoBehaviour b, string name)
        {
            string key = b.GetType().FullName + "." + name;
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            try { if (m.Invoke(b, null) is IEnumerator e) b.StartCoroutine(e); }
            catch (TargetInvocationException ex) { Error(ex.InnerException); }
        }

        internal static void Try(Action a)
        {
            try { a(); }
            catch (TargetInvocationException ex) { Error(ex.InnerException); }
            catch (Exception ex) { Error(ex); }
        }

        public static void Error(Exception ex) { Error(ex.ToString()); }
        public static void Error(string text) { Errors.Add(text); Log("ERROR " + text); }
    }
}
