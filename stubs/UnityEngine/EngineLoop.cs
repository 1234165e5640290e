// Stand-in of the Unity engine: the frame loop that runs the game's scripts.
//
// Entry for the host: call UnityEngine.EngineLoop.Tick(deltaTime) once a frame. A frame:
//   1. advances Time (time, deltaTime, frameCount),
//   2. carries out a scene switch asked for by SceneManager.LoadScene/LoadSceneAsync,
//   3. calls Start on scripts that have not started, then Update on every live script,
//   4. resumes coroutines (yield null, WaitForSeconds, nested IEnumerator/Coroutine, AsyncOperation...),
//   5. calls LateUpdate, then resumes coroutines waiting for WaitForEndOfFrame,
//   6. destroys what Object.Destroy queued.
// Awake and OnEnable run at once when a script is added to an active object or its object becomes
// active; OnDisable/OnDestroy when it is disabled/destroyed. EngineLoop.Pause(bool) sends
// OnApplicationPause, EngineLoop.Quit() (also reached by Application.Quit) sends OnApplicationQuit and
// sets QuitRequested, on which the host stops.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

/// <summary>
/// Keeps the coroutines that are running and the destructions queued for a later time between
/// frames, and drives every message method through Callbacks, which looks each one up by reflection
/// once per type, name and argument count and caches the result, a miss included.
/// </summary>
public static class EngineLoop
{
    private static readonly List<Coroutine> Running = new List<Coroutine>();
    private static readonly List<(Object Target, float At)> Doomed = new List<(Object, float)>();

    /// <summary>Set once Quit ran (Application.Quit): the host ends its loop.</summary>
    public static bool QuitRequested { get; private set; }

    /// <summary>
    /// FixedUpdate is never called here, while Unity calls it on its own fixed time step.
    /// </summary>
    public static void Tick(float deltaTime)
    {
        Time.Advance(deltaTime);
        SceneManager.CompletePendingLoad();

        foreach (var s in Scripts())
        {
            if (!s.Live || s.Started) continue;
            s.Started = true;
            if (Callbacks.Call(s, "Start") is IEnumerator routine) s.StartCoroutine(routine);
        }
        foreach (var s in Scripts())
            if (s.Live && s.Started) Callbacks.Call(s, "Update");
        ResumeCoroutines(endOfFrame: false);
        foreach (var s in Scripts())
            if (s.Live && s.Started) Callbacks.Call(s, "LateUpdate");
        ResumeCoroutines(endOfFrame: true);

        var due = Doomed.Where(d => d.At <= Time.time).ToList();
        Doomed.RemoveAll(due.Contains);
        foreach (var d in due) DestroyNow(d.Target);
    }

    public static void Pause(bool paused)
    {
        foreach (var s in Scripts())
            if (s.Live) Callbacks.Call(s, "OnApplicationPause", paused);
    }

    public static void Quit()
    {
        if (QuitRequested) return;
        QuitRequested = true;
        foreach (var s in Scripts())
            if (s.Live) Callbacks.Call(s, "OnApplicationQuit");
    }

    private static List<MonoBehaviour> Scripts() =>
        GameObject.All.SelectMany(g => g.Components).OfType<MonoBehaviour>().ToList();

    #region Awake, OnEnable, OnDisable

    /// <summary>Brings every behaviour under <paramref name="root"/> in line with its object's active state.</summary>
    internal static void Refresh(GameObject root)
    {
        foreach (var g in root.SelfAndDescendants(includeInactive: true).ToList())
            foreach (var b in g.Components.OfType<Behaviour>().ToList())
                Sync(b);
    }

    /// <summary>Wakes the behaviour once its object is active, enables or disables it as it should be.</summary>
    internal static void Sync(Behaviour b)
    {
        if (b.IsDestroyed || b.gameObject == null) return;
        bool active = b.gameObject.activeInHierarchy;
        if (active && !b.Awoken)
        {
            b.Awoken = true;
            Callbacks.Call(b, "Awake");
            if (b.IsDestroyed) return;
        }
        bool live = active && b.enabled;
        if (live == b.Live) return;
        b.Live = live;
        Callbacks.Call(b, live ? "OnEnable" : "OnDisable");
        if (!active && b is MonoBehaviour m) StopCoroutines(m, c => true);
    }

    #endregion

    #region Destroy

    internal static void QueueDestroy(Object target, float delay)
    {
        if (target) Doomed.Add((target, Time.time + delay));
    }

    internal static void DestroyNow(Object target)
    {
        if (!target) return;
        switch (target)
        {
            case GameObject go:
                var tree = go.SelfAndDescendants(includeInactive: true).ToList();
                var behaviours = tree.SelectMany(g => g.Components.OfType<Behaviour>()).ToList();
                foreach (var b in behaviours) Disable(b);
                foreach (var b in behaviours.Where(x => x.Awoken)) Callbacks.Call(b, "OnDestroy");
                go.transform.Detach();
                foreach (var g in tree)
                {
                    foreach (var c in g.Components) c.IsDestroyed = true;
                    g.IsDestroyed = true;
                    GameObject.All.Remove(g);
                }
                break;
            case Transform _:
                Debug.LogError("Destroying the Transform of a GameObject is not allowed; destroy the GameObject instead.");
                break;
            case Component c:
                if (c is Behaviour behaviour)
                {
                    Disable(behaviour);
                    if (behaviour.Awoken) Callbacks.Call(behaviour, "OnDestroy");
                }
                c.IsDestroyed = true;
                c.gameObject.Components.Remove(c);
                break;
            default:
                if (target is ScriptableObject)
                {
                    Callbacks.Call(target, "OnDisable");
                    Callbacks.Call(target, "OnDestroy");
                }
                target.IsDestroyed = true;
                break;
        }
    }

    private static void Disable(Behaviour b)
    {
        if (b is MonoBehaviour m) StopCoroutines(m, c => true);
        if (!b.Live) return;
        b.Live = false;
        Callbacks.Call(b, "OnDisable");
    }

    #endregion

    #region Coroutines

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
    {
        if (routine == null)
        {
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such routine on " + owner.GetType().Name);
            return null;
        }
        if (!owner.gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(owner, routine, methodName);
        Running.Add(c);
        Step(c);
        return c;
    }

    internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
    {
        foreach (var c in Running)
            if (c.Owner == (object)owner && which(c)) c.Done = true;
    }

    /// <summary>Runs the coroutine until it yields something to wait for or ends.</summary>
    private static void Step(Coroutine c)
    {
        while (!c.Done)
        {
            if (c.Stack.Count == 0)
            {
                c.Done = true;
                return;
            }
            var top = c.Stack.Peek();
            try
            {
                if (!top.MoveNext())
                {
                    c.Stack.Pop();
                    continue;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.Done = true;
                return;
            }
            if (top.Current is IEnumerator nested)
            {
                c.Stack.Push(nested);
                continue;
            }
            c.Waiting = top.Current;
            c.YieldFrame = Time.frameCount;
            if (c.Waiting is WaitForSeconds w) c.ResumeAt = Time.time + w.Seconds;
            return;
        }
    }

    private static bool Ready(Coroutine c, bool endOfFrame)
    {
        if (c.Waiting is WaitForEndOfFrame) return endOfFrame;
        if (endOfFrame) return false;
        // WaitForFixedUpdate, having no fixed step here, falls to the last case and resumes on the
        // next frame like yield null, while Unity resumes it after the next FixedUpdate pass.
        return c.Waiting switch
        {
            Coroutine other => other.Done,
            AsyncOperation op => op.isDone,
            WaitForSeconds _ => Time.frameCount > c.YieldFrame && Time.time >= c.ResumeAt,
            _ => Time.frameCount > c.YieldFrame,
        };
    }

    private static void ResumeCoroutines(bool endOfFrame)
    {
        foreach (var c in Running.ToList())
        {
            if (c.Done) continue;
            if (!c.Owner || !c.Owner.gameObject.activeInHierarchy) c.Done = true;
            else if (Ready(c, endOfFrame)) Step(c);
        }
        Running.RemoveAll(c => c.Done);
    }

    #endregion

    /// <summary>Finds and calls a script's message methods by name, whatever their access, as the engine does.</summary>
    internal static class Callbacks
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int parameters = 0)
        {
            if (Cache.TryGetValue((type, name + parameters), out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters);
            return Cache[(type, name + parameters)] = found;
        }

        internal static object Call(Object target, string name, params object[] args)
        {
            if (!(target is MonoBehaviour || target is ScriptableObject)) return null;
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
