// Stand-in of the Unity engine: the scene object that holds a transform and components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public sealed class GameObject : Object
{
    /// <summary>Every live game object, in creation order.</summary>
    internal static readonly List<GameObject> All = new List<GameObject>();

    internal readonly List<Component> Components = new List<Component>();
    private bool _activeSelf = true;

    /// <summary>Set by DontDestroyOnLoad on a root and what hangs under it: it survives scene switches.</summary>
    internal bool KeptOnLoad { get; private set; }

    internal void KeepOnLoad(bool keep)
    {
        foreach (var g in SelfAndDescendants(includeInactive: true)) g.KeptOnLoad = keep;
    }

    public GameObject() : this("New Game Object") { }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = new Transform();
        Attach(transform);
        All.Add(this);
        foreach (var type in components) AddComponent(type);
    }

    public Transform transform { get; private set; }
    public GameObject gameObject => this;
    /// <summary>
    /// Any value is stored here, unlike Unity, which logs an error for a layer outside 0 to 31.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted here, while Unity throws when the tag is not defined in the project's
    /// tag list.
    /// </summary>
    public string tag { get; set; } = "Untagged";

    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeSelf && !IsDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (value == _activeSelf) return;
        bool was = activeInHierarchy;
        _activeSelf = value;
        if (was != activeInHierarchy) EngineLoop.Refresh(this);
    }

    /// <summary>Sets the state without waking or disabling anything (used while an object is built).</summary>
    internal void SetActiveState(bool value) => _activeSelf = value;

    public static GameObject Find(string name) =>
        All.FirstOrDefault(g => g.activeInHierarchy && (name.Contains('/') ? PathOf(g).EndsWith("/" + name.TrimStart('/')) : g.name == name));

    private static string PathOf(GameObject g) => (g.transform.parent ? PathOf(g.transform.parent.gameObject) : "") + "/" + g.name;

    private void Attach(Component c)
    {
        c.gameObject = this;
        Components.Add(c);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type) => AddComponent(type, wake: true);

    internal Component AddComponent(Type type, bool wake)
    {
        if (type == typeof(RectTransform) || type == typeof(Transform))
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform(new RectTransform());
            return transform;
        }
        var c = (Component)Activator.CreateInstance(type, nonPublic: true);
        FillSerializedFields(c);
        foreach (var required in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>().SelectMany(r => r.Types))
            if (required != null && !required.IsAbstract && GetComponent(required) == null) AddComponent(required, wake);
        Attach(c);
        if (wake && c is Behaviour b) EngineLoop.Sync(b);
        return c;
    }

    private void ReplaceTransform(RectTransform rect)
    {
        var old = transform;
        old.CopyLocalTo(rect);
        rect.AdoptHierarchyOf(old);
        Components[Components.IndexOf(old)] = rect;
        rect.gameObject = this;
        transform = rect;
        old.IsDestroyed = true;
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

    public Component GetComponent(Type type) => Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.IsDestroyed);

    public Component GetComponent(string type) => Components.FirstOrDefault(c => c.GetType().Name == type && !c.IsDestroyed);

    public T[] GetComponents<T>() => Components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();

    public void GetComponents<T>(List<T> results)
    {
        results.Clear();
        results.AddRange(GetComponents<T>());
    }

    public void GetComponents(Type type, List<Component> results)
    {
        results.Clear();
        results.AddRange(Components.Where(c => type.IsInstanceOfType(c) && !c.IsDestroyed));
    }

    /// <summary>This object and its descendants, depth first.</summary>
    internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) yield break;
        yield return this;
        foreach (var child in transform.Children.ToList())
            foreach (var g in child.gameObject.SelfAndDescendants(includeInactive))
                yield return g;
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
        SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
    {
        results.Clear();
        results.AddRange(GetComponentsInChildren<T>(includeInactive));
    }

    public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

    public T[] GetComponentsInParent<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        for (var t = transform; t != null; t = t.parent)
            if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
        return found.ToArray();
    }

    public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

    public Component GetComponentInParent(Type type)
    {
        for (var t = transform; t != null; t = t.parent)
            if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(type) is Component c) return c;
        return null;
    }

    /// <summary>Calls the method of that name on each script of the object that has one.</summary>
    public void SendMessage(string methodName, object value)
    {
        // Invoke throws here when a script's method of that name takes no parameter, while Unity
        // calls such a method and drops the value. When no script has the method, nothing happens
        // here, while Unity's default options log an error.
        foreach (var c in Components.OfType<MonoBehaviour>().ToList())
            c.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(c, new[] { value });
    }
}
