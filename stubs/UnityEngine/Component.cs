// Stand-in of the Unity engine: components, behaviours and scripts (MonoBehaviour) with coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
    public Component GetComponent(string type) => gameObject.GetComponent(type);
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
    public void GetComponents(Type type, List<Component> results) => gameObject.GetComponents(type, results);
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
    public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
}

public class Behaviour : Component
{
    private bool _enabled = true;

    /// <summary>Awake has run / OnEnable has run without a later OnDisable / Start has run.</summary>
    internal bool Awoken, Live, Started;

    public bool enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value) return;
            _enabled = value;
            EngineLoop.Sync(this);
        }
    }

    internal void SetEnabledState(bool value) => _enabled = value;

    public bool isActiveAndEnabled => Live;
}

/// <summary>
/// A game script. The frame loop (<see cref="EngineLoop"/>) calls its Awake, OnEnable, Start,
/// Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause and OnApplicationQuit, found by name
/// like the engine does, whatever their access.
/// </summary>
public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);

    public Coroutine StartCoroutine(string methodName) =>
        EngineLoop.StartCoroutine(this, (IEnumerator)EngineLoop.Callbacks.Find(GetType(), methodName)?.Invoke(this, null), methodName);

    public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, c => c == routine);
    public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.Routine == routine);
    public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.MethodName == methodName);
    public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);

    public static void print(object message) => Debug.Log(message);
}
