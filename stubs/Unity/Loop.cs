// Stand-in for the Unity engine (UnityEngine): MonoBehaviour messages, coroutines, yield instructions, Time and the host's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
    internal bool Awoken;
    internal bool Started;

    internal void RunAwake()
    {
        if (Awoken) return;
        Awoken = true;
        Messages.Invoke(this, "Awake");
    }

    public Coroutine StartCoroutine(IEnumerator p_routine)
    {
        if (p_routine == null) throw new NullReferenceException("StartCoroutine: routine is null");
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            return null;
        }
        return PlayerLoop.Start(this, p_routine);
    }

    /// <summary>Finds the method by name (any access, inherited too); passes p_value only if it takes a parameter.</summary>
    public Coroutine StartCoroutine(string p_methodName, object p_value = null)
    {
        MethodInfo method = null;
        for (var t = GetType(); t != null && method == null; t = t.BaseType)
            method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == p_methodName && m.GetParameters().Length <= 1)
                .OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
        if (method == null)
        {
            Debug.LogError($"Coroutine '{p_methodName}' couldn't be started: no such method on {GetType().Name}");
            return null;
        }
        var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 1 ? new[] { p_value } : null);
        return StartCoroutine(routine);
    }

    public void StopCoroutine(Coroutine p_routine) => p_routine?.Stop();
}

public sealed class Coroutine
{
    internal readonly MonoBehaviour Owner;
    private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
    private int _resumeFrame;
    private double _resumeTime;
    private bool _endOfFrame;
    private Coroutine _waitFor;

    internal Coroutine(MonoBehaviour p_owner, IEnumerator p_routine)
    {
        Owner = p_owner;
        _stack.Push(p_routine);
    }

    internal bool Done { get; private set; }

    internal void Stop() => Done = true;

    internal bool IsReady(bool p_endOfFramePhase)
    {
        if (Done || Time.frameCount < _resumeFrame) return false;
        if (_endOfFrame) return p_endOfFramePhase;
        return !p_endOfFramePhase && Time.Now >= _resumeTime - 1e-6 && (_waitFor == null || _waitFor.Done);
    }

    /// <summary>Runs the routine until its next yield and records what it waits for.</summary>
    internal void Step()
    {
        _endOfFrame = false;
        _waitFor = null;
        _resumeTime = 0;
        _resumeFrame = 0;
        while (!Done)
        {
            if (_stack.Count == 0)
            {
                Done = true;
                return;
            }
            IEnumerator top = _stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogError(e);
                Done = true;
                return;
            }
            if (Done) return;
            if (!more)
            {
                _stack.Pop();
                continue;
            }
            switch (top.Current)
            {
                case IEnumerator nested:
                    _stack.Push(nested);
                    continue;
                case Coroutine other:
                    _waitFor = other;
                    return;
                case WaitForSeconds wait:
                    _resumeFrame = Time.frameCount + 1;
                    _resumeTime = Time.Now + wait.Seconds;
                    return;
                case WaitForEndOfFrame _:
                    _endOfFrame = true;
                    _resumeFrame = PlayerLoop.InFrame && !PlayerLoop.InEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                    return;
                default:
                    _resumeFrame = Time.frameCount + 1;
                    return;
            }
        }
    }
}

public sealed class WaitForSeconds
{
    internal readonly float Seconds;
    public WaitForSeconds(float p_seconds) { Seconds = p_seconds; }
}

/// <summary>Not an IEnumerator: a coroutine yielding it resumes at the end of the frame.</summary>
public sealed class WaitForEndOfFrame { }

/// <summary>As Unity's CustomYieldInstruction: MoveNext stays true until the time has passed on Time.realtimeSinceStartup.</summary>
public class WaitForSecondsRealtime : IEnumerator
{
    private readonly float _time;
    private double _until = -1;

    public WaitForSecondsRealtime(float p_time) { _time = p_time; }

    public object Current => null;

    public bool MoveNext()
    {
        if (_until < 0) _until = Time.Realtime + _time;
        if (Time.Realtime < _until - 1e-6) return true;
        _until = -1;
        return false;
    }

    public void Reset() { }
}

public static class Time
{
    internal static double Now;
    internal static double FixedNow;
    internal static double Realtime;
    internal static float Delta;
    internal static bool InFixedStep;

    public static float deltaTime => InFixedStep ? fixedDeltaTime : Delta;
    public static float fixedDeltaTime { get; internal set; } = 0.02f;
    public static float time => (float)(InFixedStep ? FixedNow : Now);
    public static float realtimeSinceStartup => (float)Realtime;
    public static int frameCount { get; internal set; }
}

/// <summary>Finds and calls MonoBehaviour messages by name through reflection (any access, inherited too).</summary>
internal static class Messages
{
    private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

    internal static MethodInfo Find(Type p_type, string p_name)
    {
        if (_cache.TryGetValue((p_type, p_name), out var method)) return method;
        for (var t = p_type; t != null && method == null; t = t.BaseType)
            method = t.GetMethod(p_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, Type.EmptyTypes, null);
        return _cache[(p_type, p_name)] = method;
    }

    internal static object Invoke(object p_target, string p_name)
    {
        var method = Find(p_target.GetType(), p_name);
        if (method == null) return null;
        try { return method.Invoke(p_target, null); }
        catch (TargetInvocationException e)
        {
            Debug.LogError(e.InnerException);
            return null;
        }
    }
}

/// <summary>The host's frame loop: advances Time and calls Start, FixedUpdate, Update, coroutines and delayed destroys.</summary>
public static class PlayerLoop
{
    internal static readonly List<GameObject> Objects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
    private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
    private static readonly List<(Object Target, double Due)> _destroys = new List<(Object, double)>();
    internal static bool InFrame;
    internal static bool InEndOfFrame;

    /// <summary>Seconds each RunFrame advances Time by (default 0.02).</summary>
    public static float FrameDeltaTime { get; set; } = 0.02f;

    public static void RunFrame()
    {
        if (InFrame) throw new InvalidOperationException("PlayerLoop.RunFrame called from inside a frame.");
        InFrame = true;
        try
        {
            Time.frameCount++;
            Time.Delta = FrameDeltaTime;
            Time.Now += FrameDeltaTime;
            // Time.realtimeSinceStartup reads the wall clock in Unity, but here it only grows by
            // FrameDeltaTime on each RunFrame. WaitForSecondsRealtime therefore counts simulated
            // frames, not elapsed real time, and a frame that runs slowly or quickly changes
            // nothing.
            Time.Realtime += FrameDeltaTime;
            RunStarts();
            // Unity caps the fixed steps in one frame by Time.maximumDeltaTime, but this loop has
            // no cap and runs every step that fits. For example, FrameDeltaTime 0.1 with
            // fixedDeltaTime 0.02 gives five FixedUpdate steps in each frame.
            while (Time.FixedNow + Time.fixedDeltaTime <= Time.Now + 1e-7)
            {
                Time.FixedNow += Time.fixedDeltaTime;
                Time.InFixedStep = true;
                try { Send("FixedUpdate"); }
                finally { Time.InFixedStep = false; }
            }
            RunStarts();
            Send("Update");
            StepCoroutines(false);
            InEndOfFrame = true;
            StepCoroutines(true);
            InEndOfFrame = false;
            ProcessDestroys();
        }
        finally
        {
            InFrame = false;
            InEndOfFrame = false;
            Time.InFixedStep = false;
        }
    }

    public static void RunFrames(int p_count)
    {
        for (int i = 0; i < p_count; i++) RunFrame();
    }

    public static void RunSeconds(float p_seconds) => RunFrames((int)Math.Ceiling(p_seconds / FrameDeltaTime - 1e-4));

    /// <summary>Destroys every scene object (ScriptableObjects are assets and stay), clears coroutines, resets Time.</summary>
    public static void Reset()
    {
        foreach (var go in Objects.ToArray())
            if (go.transform.parent == null) DestroyNow(go);
        Objects.Clear();
        Behaviours.Clear();
        _coroutines.Clear();
        _destroys.Clear();
        Time.Now = Time.FixedNow = Time.Realtime = 0;
        Time.Delta = 0f;
        Time.frameCount = 0;
        Time.fixedDeltaTime = 0.02f;
        FrameDeltaTime = 0.02f;
    }

    /// <summary>Starts a scene-level coroutine not bound to any behaviour.</summary>
    public static Coroutine StartCoroutine(IEnumerator p_routine) => Start(null, p_routine);

    internal static Coroutine Start(MonoBehaviour p_owner, IEnumerator p_routine)
    {
        var coroutine = new Coroutine(p_owner, p_routine);
        _coroutines.Add(coroutine);
        coroutine.Step();
        return coroutine;
    }

    private static bool IsLive(MonoBehaviour p_behaviour) =>
        !p_behaviour.IsDestroyed && p_behaviour.enabled && p_behaviour.gameObject.activeInHierarchy;

    private static void RunStarts()
    {
        while (true)
        {
            var pending = Behaviours.Where(b => b.Awoken && !b.Started && IsLive(b)).ToArray();
            if (pending.Length == 0) return;
            foreach (var b in pending)
            {
                if (b.Started || !IsLive(b)) continue;
                b.Started = true;
                if (Messages.Invoke(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
        }
    }

    private static void Send(string p_message)
    {
        foreach (var b in Behaviours.ToArray())
            if (b.Started && IsLive(b) && Messages.Find(b.GetType(), p_message) != null)
                Messages.Invoke(b, p_message);
    }

    private static void StepCoroutines(bool p_endOfFrame)
    {
        foreach (var c in _coroutines.ToArray())
            if (c.IsReady(p_endOfFrame)) c.Step();
        _coroutines.RemoveAll(c => c.Done);
    }

    internal static void StopCoroutinesUnder(GameObject p_root)
    {
        var owners = new HashSet<MonoBehaviour>(p_root.GetComponentsInChildren<MonoBehaviour>(true));
        foreach (var c in _coroutines)
            if (c.Owner != null && owners.Contains(c.Owner)) c.Stop();
    }

    private static void StopCoroutinesOf(MonoBehaviour p_owner)
    {
        foreach (var c in _coroutines)
            if (ReferenceEquals(c.Owner, p_owner)) c.Stop();
    }

    internal static void ScheduleDestroy(Object p_target, float p_delay) =>
        _destroys.Add((p_target, Time.Now + Math.Max(0f, p_delay)));

    private static void ProcessDestroys()
    {
        for (int i = 0; i < _destroys.Count; i++)
        {
            var (target, due) = _destroys[i];
            if (due > Time.Now + 1e-6) continue;
            _destroys.RemoveAt(i--);
            DestroyNow(target);
        }
    }

    internal static void DestroyNow(Object p_target)
    {
        if (p_target.IsDestroyed || p_target.IsDestroying) return;
        if (p_target is Transform)
        {
            Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
            return;
        }
        var go = p_target as GameObject;
        Object[] parts = go == null ? new[] { p_target } : go.Components.Where(c => !c.IsDestroying && !c.IsDestroyed).ToArray<Object>();
        p_target.IsDestroying = true;
        foreach (var part in parts)
        {
            part.IsDestroying = true;
            // OnDestroy only for behaviours that were awoken (as Unity), and for ScriptableObjects.
            if (!(part is MonoBehaviour mb) || mb.Awoken) Messages.Invoke(part, "OnDestroy");
        }
        if (go != null)
            foreach (var child in go.transform.Children.ToArray()) DestroyNow(child.gameObject);
        foreach (var part in parts)
        {
            if (part is MonoBehaviour mb)
            {
                StopCoroutinesOf(mb);
                Behaviours.Remove(mb);
            }
            if (go == null && part is Component c) c.gameObject?.Components.Remove(c);
            part.IsDestroyed = true;
        }
        if (go == null) return;
        go.transform.DetachSilently();
        Objects.Remove(go);
        go.IsDestroyed = true;
    }
}
