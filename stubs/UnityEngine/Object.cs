// Stand-in of the Unity engine: the base of every engine object, with the engine's null semantics
// (a destroyed object equals null and converts to false), instantiation and destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags
{
    None = 0,
    HideInHierarchy = 1,
    HideInInspector = 2,
    DontSaveInEditor = 4,
    NotEditable = 8,
    DontSaveInBuild = 16,
    DontUnloadUnusedAsset = 32,
    DontSave = 52,
    HideAndDontSave = 61,
}

public class Object
{
    private static int _lastId;
    private readonly int _id = ++_lastId;
    private string _name = "";

    internal bool IsDestroyed;

    public virtual string name { get => _name; set => _name = value; }

    public HideFlags hideFlags { get; set; }

    public int GetInstanceID() => _id;

    public override string ToString() => IsDestroyed ? "null" : name + " (" + GetType().FullName + ")";
    public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;
    public override int GetHashCode() => _id;

    private static bool IsNull(Object o) => o is null || o.IsDestroyed;

    public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);

    /// <summary>Destroys the object at the end of the frame (or after <paramref name="t"/> seconds).</summary>
    public static void Destroy(Object obj, float t = 0) => EngineLoop.QueueDestroy(obj, t);
    /// <summary>The older name of Destroy.</summary>
    public static void DestroyObject(Object obj) => Destroy(obj);

    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => EngineLoop.DestroyNow(obj);

    /// <summary>Keeps the object's root, and all under it, through scene switches.</summary>
    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        if (go != null) go.transform.root.gameObject.KeepOnLoad(true);
    }

    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

    public static Object FindObjectOfType(Type type)
    {
        foreach (var go in GameObject.All.ToList())
        {
            if (!go.activeInHierarchy) continue;
            if (type.IsInstanceOfType(go)) return go;
            var c = go.GetComponent(type);
            if (c) return c;
        }
        return null;
    }

    /// <summary>
    /// Copies the object. A GameObject or Component is copied with its whole hierarchy: each component
    /// gets its serialized fields copied as the engine's serializer copies them (CopyValue),
    /// references into the copied hierarchy pointing at the copies; the copy is then woken like a
    /// new object.
    /// </summary>
    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

    public static Object Instantiate(Object original)
    {
        if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var go = original as GameObject ?? (original as Component)?.gameObject;
        if (go == null)
        {
            var copy = original.Copy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        var map = new Dictionary<Object, Object>();
        var clone = CloneTree(go, map);
        foreach (var pair in map)
            if (pair.Key is Component c && !(c is Transform)) CopySerializedFields(c, (Component)pair.Value, map);
        clone.name = go.name + "(Clone)";
        clone.SetActive(go.activeSelf);
        return map[original];
    }

    /// <summary>A copy of an asset (not a scene object).</summary>
    private protected virtual Object Copy() => (Object)MemberwiseClone();

    private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, Transform parent = null)
    {
        var copy = new GameObject(source.name, source.transform.GetType()) { layer = source.layer, tag = source.tag };
        copy.SetActiveState(parent == null ? false : source.activeSelf);
        map[source] = copy;
        map[source.transform] = copy.transform;
        source.transform.CopyLocalTo(copy.transform);
        if (parent != null) copy.transform.SetParent(parent, false);
        foreach (var c in source.Components.ToList())
            if (!(c is Transform)) map[c] = copy.AddComponent(c.GetType(), wake: false);
        foreach (Transform child in source.transform)
            CloneTree(child.gameObject, map, copy.transform);
        return copy;
    }

    /// <summary>
    /// What the engine's serializer gives a new component: each field of the game's that it
    /// serializes and that holds nothing gets an empty string, list or array, or a new instance of
    /// a serializable class (filled the same way); references to engine objects stay null.
    /// </summary>
    private protected static void FillSerializedFields(object target, int depth = 0)
    {
        for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null)
                    continue;
                var type = f.FieldType;
                object value = null;
                if (type == typeof(string))
                    value = "";
                else if (type.IsArray && type.GetArrayRank() == 1)
                    value = Array.CreateInstance(type.GetElementType(), 0);
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    value = Activator.CreateInstance(type);
                else if (depth < 7 && type.IsClass && !type.IsAbstract && !type.IsGenericType && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type)
                         && type.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(type);
                    FillSerializedFields(value, depth + 1);
                }
                if (value != null)
                    f.SetValue(target, value);
            }
        }
    }

    /// <summary>
    /// A serialized value as the engine's serializer copies it: engine objects by reference (to the
    /// copy where they point into the copied hierarchy), plain values as they are, and arrays, lists
    /// and the game's serializable classes anew: a class is built by its constructor and gets its
    /// serialized fields copied the same way.
    /// </summary>
    private static object CopyValue(object value, Dictionary<Object, Object> map, int depth = 0)
    {
        if (value is Object o)
            return map.TryGetValue(o, out var mapped) ? mapped : o;
        var type = value?.GetType();
        if (value == null || value is string || type.IsValueType || depth >= 7)
            return value;
        if (value is Array array)
        {
            var copy = Array.CreateInstance(type.GetElementType(), array.Length);
            for (var i = 0; i < array.Length; i++)
                copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
            return copy;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (System.Collections.IList)Activator.CreateInstance(type);
            foreach (var item in (System.Collections.IList)value)
                list.Add(CopyValue(item, map, depth + 1));
            return list;
        }
        if (!type.IsSerializable || type.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(type))
            return value;
        var instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(type, true)
            : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    f.SetValue(instance, CopyValue(f.GetValue(value), map, depth + 1));
        return instance;
    }

    private static void CopySerializedFields(Component from, Component to, Dictionary<Object, Object> map)
    {
        for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // The engine's own state is copied when it is a plain value or a reference to an
                // engine object; the game's fields when the engine would serialize them.
                if (t.Assembly == typeof(Object).Assembly
                        ? !(f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType))
                        : f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }
        if (from is Behaviour b) ((Behaviour)to).SetEnabledState(b.enabled);
    }
}
