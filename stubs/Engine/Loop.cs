// Stand-in for Unity's player loop (UnityEngine): frames, Time, coroutines, Random, Debug logging.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Stand-in only: drives the frames, since there is no engine to do it.
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        const double Eps = 1e-6;

        // One frame: time moves on, pending Start, FixedUpdate, Update, coroutines, animators, LateUpdate.
        public static void Frame()
        {
            Time.Step();

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started || !Running(mb)) continue;
                mb.started = true;
                if (Messages.Send(mb, "Start") is IEnumerator routine && Running(mb)) mb.StartCoroutine(routine);
            }

            while (Time.fixedAccumulator >= Time.step - Eps && Time.step > 0)
            {
                Time.fixedAccumulator -= Time.step;
                Time.inFixedStep = true;
                try { Call("FixedUpdate"); }
                finally { Time.inFixedStep = false; }
            }

            Call("Update");

            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && !co.OwnerRunning) co.done = true;
                if (!co.done && co.Ready) co.Advance();
                if (co.done) coroutines.Remove(co);
            }

            foreach (GameObject go in objects.ToArray())
            {
                if (!go.live) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is Animator a && a.isActiveAndEnabled) a.Advance(Time.deltaTime);
            }

            Call("LateUpdate");
        }

        // Runs frames until that much game time has passed.
        public static void Run(float seconds)
        {
            double scaledStart = Time.now;
            while (true)
            {
                double passed = Time.now - scaledStart;
                if (passed >= seconds - Eps) break;
                Frame();
            }
        }

        // Destroys every root object of the scene that wasn't kept with DontDestroyOnLoad.
        public static void UnloadScene()
        {
            foreach (GameObject go in objects.ToArray())
                if (go && go.transform.parent == null && go.inScene && !go.keepOnLoad) Object.Destroy(go);
        }

        static bool Running(MonoBehaviour mb) => !mb.destroyed && mb.enabledFlag && mb.awoken && mb.go != null && mb.go.live;

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.live) continue;
                foreach (Component c in go.components) if (c is MonoBehaviour mb && mb.enabledFlag) list.Add(mb);
            }
            return list;
        }

        static void Call(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started && Running(mb)) Messages.Send(mb, message);
        }

        internal static List<Object> LiveObjects(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.live) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
            }
            foreach (ScriptableObject so in assets) if (type.IsInstanceOfType(so) && so) found.Add(so);
            return found;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines) if (co.owner == owner) co.done = true;
        }
    }

    public static class Time
    {
        internal static double now, fixedAccumulator, step = 0.02;
        internal static bool inFixedStep;
        static float frameDelta = 0.02f;

        public static float time => (float)now;
        public static float unscaledTime => (float)now;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        /// <summary>
        /// Unity lets scripts set fixedDeltaTime, but this stub gives it only a getter, so the
        /// fixed step always stays 0.02 seconds.
        /// </summary>
        public static float fixedDeltaTime { get; } = 0.02f;
        public static int frameCount { get; private set; }

        // A frame lasts one fixed step; nothing scales time, so game time and real time move together.
        internal static void Step()
        {
            step = Math.Round(fixedDeltaTime, 6);
            frameCount++;
            now += step;
            fixedAccumulator += step;
            frameDelta = (float)step;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        double resumeAt = double.NegativeInfinity;
        int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool OwnerRunning => !owner.destroyed && owner.go != null && owner.go.live;

        internal bool Ready => Time.frameCount >= resumeFrame && Time.now >= resumeAt - 1e-6;

        // Runs the routine to its next yield (WaitForSeconds waits that long in game time, anything else a frame), or its end.
        internal void Advance()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); done = true; return; }
            if (!more) { done = true; return; }
            resumeAt = routine.Current is WaitForSeconds w ? Time.now + w.seconds : double.NegativeInfinity;
            resumeFrame = Time.frameCount + 1;
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }
        /// <summary>
        /// Unity's Random.value can return 1.0 because its range is inclusive, but NextDouble stops
        /// short of 1, so this stub never returns exactly 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        /// <summary>
        /// This float Range likewise never reaches maxInclusive, which Unity's inclusive float
        /// range can return.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * (float)rng.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;
    }

    /// <summary>
    /// Unity's LogType also has Assert between Error and Warning, so Warning, Log and Exception
    /// here each have a numeric value one lower than Unity's.
    /// </summary>
    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        /// <summary>
        /// Unity logs an exception with its stack trace, but this stub prints only the type name
        /// and the message.
        /// </summary>
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message);

        static void Write(LogType type, string text) => Console.WriteLine("[Unity " + type + "] " + text);
    }
}
