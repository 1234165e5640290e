// Stand-in of the Unity engine: input (no device here: no keys pressed, no touches, no on-screen
// keyboard), random numbers, layers, the cursor and the download cache.
namespace UnityEngine;

public enum KeyCode { None = 0, Escape = 27, Menu = 319 }

public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

public struct Touch
{
    public Vector2 position { get; set; }
    public Vector2 deltaPosition { get; set; }
    public TouchPhase phase { get; set; }
}

public static class Input
{
    public static Vector3 acceleration => Vector3.zero;
    public static int touchCount => 0;
    public static Touch[] touches => new Touch[0];
    public static Touch GetTouch(int index) => touches[index];
    public static bool GetKeyDown(KeyCode key) => false;
}

public static class TouchScreenKeyboard
{
    public static bool visible => false;
    public static Rect area => new Rect(0, 0, 0, 0);
}

public static class Random
{
    private static readonly System.Random Source = new System.Random();

    /// <summary>A number in [0, 1].</summary>
    public static float value => (float)Source.NextDouble();

    public static float Range(float min, float max) => min + (max - min) * value;

    /// <summary>An integer in [min, max), or min when max is not above it.</summary>
    public static int Range(int min, int max) => max <= min ? min : Source.Next(min, max);
}

public struct LayerMask
{
    // The engine's built-in layers; a layer the game names is given the next free index from 8
    // on, as if the project's settings defined it.
    private static readonly System.Collections.Generic.List<string> Names = new System.Collections.Generic.List<string>
        { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

    public int value { get; set; }

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };

    public static int NameToLayer(string layerName)
    {
        if (string.IsNullOrEmpty(layerName)) return -1;
        var i = Names.IndexOf(layerName);
        if (i < 0 && Names.Count < 32) Names.Add(layerName);
        return Names.IndexOf(layerName);
    }

    public static int GetMask(params string[] layerNames)
    {
        int mask = 0;
        foreach (var n in layerNames)
        {
            var layer = NameToLayer(n);
            if (layer >= 0) mask |= 1 << layer;
        }
        return mask;
    }
}

public enum CursorMode { Auto = 0, ForceSoftware = 1 }

public static class Cursor
{
    public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
}

public static class Caching
{
    /// <summary>No bundle is ever downloaded, so none is cached.</summary>
    public static bool IsVersionCached(string url, int version) => false;
}
