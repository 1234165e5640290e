// Stand-in of the Unity engine: assets loaded by path from the game's shipped data files, data
// assets (ScriptableObject) and text assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine;

/// <summary>
/// Loads an asset by its path under the game's Resources folder (given without extension). The folder
/// is <see cref="Root"/> when the host set it, else the environment variable GAME_RESOURCES, else the
/// first `src/Resources` (or `Resources`) folder found walking up from the program's folder.
/// A file of that path (any extension) is read into a TextAsset, or, when a ScriptableObject type is
/// asked for, into a new instance of it whose serialized fields are filled from the file's JSON.
/// A prefab (GameObject) with no file is a blank placeholder: an object named after the path's last
/// part, that <see cref="FillPlaceholder"/> (the host's part) fills with the view that serves the
/// path; one a path. Like a prefab asset it is active but out of the scenes (under an inactive
/// holder kept across scene switches), so that only its copies wake. Anything else (textures,
/// sounds) is not shipped: null.
/// </summary>
public static class Resources
{
    private static string _root;
    private static readonly Dictionary<string, GameObject> Placeholders = new Dictionary<string, GameObject>();
    private static GameObject _assets;

    /// <summary>Fills a new placeholder prefab (path, prefab) with what serves that path, if anything.</summary>
    public static Action<string, GameObject> FillPlaceholder;

    public static string Root
    {
        get => _root ??= Environment.GetEnvironmentVariable("GAME_RESOURCES") ?? FindRoot();
        set => _root = value;
    }

    private static string FindRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            foreach (var candidate in new[] { Path.Combine(dir.FullName, "src", "Resources"), Path.Combine(dir.FullName, "Resources") })
                if (Directory.Exists(candidate)) return candidate;
        return Path.Combine(AppContext.BaseDirectory, "Resources");
    }

    private static string FindFile(string path)
    {
        var full = Path.Combine(Root, path.Replace('\\', '/'));
        var dir = Path.GetDirectoryName(full);
        if (!Directory.Exists(dir)) return null;
        var name = Path.GetFileName(full);
        return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
            .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
    }

    public static Object Load(string path) => Load(path, typeof(Object));

    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    public static Object Load(string path, Type systemTypeInstance)
    {
        var file = FindFile(path);
        if (file == null)
            return systemTypeInstance.IsAssignableFrom(typeof(GameObject)) ? Placeholder(path) : null;
        if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
        {
            using var json = JsonDocument.Parse(File.ReadAllText(file));
            var asset = ScriptableObject.Create(systemTypeInstance, so => SerializedData.Fill(so, json.RootElement));
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }
        if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        return null;
    }

    private static GameObject Placeholder(string path)
    {
        if (Placeholders.TryGetValue(path, out var prefab) && !prefab.IsDestroyed) return prefab;
        if (_assets == null || _assets.IsDestroyed)
        {
            _assets = new GameObject("Resources");
            _assets.SetActiveState(false);
            _assets.KeepOnLoad(true);
        }
        prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
        prefab.transform.SetParent(_assets.transform, false);
        FillPlaceholder?.Invoke(path, prefab);
        return Placeholders[path] = prefab;
    }

    /// <summary>Every live object of that type, active or not.</summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
        GameObject.All.SelectMany(g => g.Components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();

    /// <summary>Fills an object's serialized fields (public or [SerializeField]) from JSON, by field name.</summary>
    private static class SerializedData
    {
        internal static void Fill(object target, JsonElement data)
        {
            for (var t = target.GetType(); t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                            && data.ValueKind == JsonValueKind.Object && data.TryGetProperty(f.Name, out var value))
                        f.SetValue(target, Read(value, f.FieldType));
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object Read(JsonElement e, Type type)
        {
            if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
            if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal))
                return e.Deserialize(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return ScriptableObject.Create(type, so => Fill(so, e));
            if (typeof(Object).IsAssignableFrom(type))
                return null;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (var item in e.EnumerateArray()) list.Add(Read(item, itemType));
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(itemType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            var instance = Activator.CreateInstance(type, nonPublic: true);
            Fill(instance, e);
            return instance;
        }
    }
}

/// <summary>A text file asset: its text and bytes.</summary>
public class TextAsset : Object
{
    public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
    internal TextAsset(byte[] data) { bytes = data; }

    public byte[] bytes { get; }
    public string text => Encoding.UTF8.GetString(bytes);
    public override string ToString() => text;
}

/// <summary>A data asset. Its Awake and OnEnable run when it is created, after its data was loaded.</summary>
public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

    public static ScriptableObject CreateInstance(Type type) => Create(type, null);

    internal static ScriptableObject Create(Type type, Action<ScriptableObject> load)
    {
        var so = (ScriptableObject)Activator.CreateInstance(type, nonPublic: true);
        so.name = "";
        load?.Invoke(so);
        EngineLoop.Callbacks.Call(so, "Awake");
        EngineLoop.Callbacks.Call(so, "OnEnable");
        return so;
    }
}
