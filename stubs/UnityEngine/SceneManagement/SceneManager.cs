// Stand-in of the Unity engine: scenes. Loading a scene switches the active scene at the start of the
// next frame: the objects not kept by DontDestroyOnLoad are destroyed and sceneLoaded is raised.
// Scenes hold no objects of their own here: a listener of sceneLoaded (the host) builds what it needs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single = 0, Additive = 1 }

public struct Scene
{
    public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

    public string name { get; }
    public int buildIndex { get; }
}

public static class SceneManager
{
    private static Scene _active;
    private static Scene? _pending;
    private static readonly List<AsyncOperation> PendingOperations = new List<AsyncOperation>();

    /// <summary>The scene names of the build, by build index (a setting the host fills; unnamed scenes are called by their index).</summary>
    public static string[] ScenesInBuild { get; set; } = new string[0];

    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

    public static Scene GetActiveScene() => _active.name == null ? SceneAt(0) : _active;

    private static Scene SceneAt(int index) => new Scene(index < ScenesInBuild.Length ? ScenesInBuild[index] : index.ToString(), index);

    public static void LoadScene(int sceneBuildIndex) => _pending = SceneAt(sceneBuildIndex);

    public static void LoadScene(string sceneName)
    {
        var index = Array.IndexOf(ScenesInBuild, sceneName);
        _pending = index >= 0 ? SceneAt(index) : new Scene(sceneName, -1);
    }

    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
    {
        LoadScene(sceneBuildIndex);
        return Pending();
    }

    public static AsyncOperation LoadSceneAsync(string sceneName)
    {
        LoadScene(sceneName);
        return Pending();
    }

    private static AsyncOperation Pending()
    {
        var op = new AsyncOperation();
        PendingOperations.Add(op);
        return op;
    }

    /// <summary>Called by the frame loop: carries out the last load asked for.</summary>
    internal static void CompletePendingLoad()
    {
        if (_pending == null) return;
        var scene = _pending.Value;
        _pending = null;
        foreach (var root in GameObject.All.Where(g => g.transform.parent == null && !g.KeptOnLoad).ToList())
            EngineLoop.DestroyNow(root);
        _active = scene;
        sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        foreach (var op in PendingOperations) op.isDone = true;
        PendingOperations.Clear();
    }
}
