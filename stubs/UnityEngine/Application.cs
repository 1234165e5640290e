// Stand-in of the Unity engine: the application, screen, clock, device, saved preferences and log,
// holding plain values.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine;

public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

public static class Application
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static event LogCallback logMessageReceived;

    public static bool isPlaying => true;
    public static int targetFrameRate { get; set; } = -1;
    public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

    // The folders are plain settings; the host may point them elsewhere.
    public static string dataPath { get; set; } = AppContext.BaseDirectory;
    public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-client", "persistent");
    public static string temporaryCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "game-client", "cache");

    /// <summary>Nothing is opened here: the address is only logged.</summary>
    public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);

    /// <summary>A call into the web page hosting the player: there is none, so it is only logged.</summary>
    public static void ExternalCall(string functionName, params object[] args) => Console.WriteLine("[ExternalCall] " + functionName);

    public static void Quit() => EngineLoop.Quit();

    internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
}

public static class Screen
{
    /// <summary>
    /// Settable here so a host can choose the size; in Unity these are read-only and follow the
    /// real window.
    /// </summary>
    public static int width { get; set; } = 1280;
    public static int height { get; set; } = 720;
    public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
}

public static class Time
{
    private static readonly Stopwatch Clock = Stopwatch.StartNew();

    public static float time { get; private set; }
    public static float deltaTime { get; private set; }
    public static int frameCount { get; private set; }
    public static float timeScale { get; set; } = 1;
    public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

    internal static void Advance(float dt)
    {
        deltaTime = dt * timeScale;
        time += deltaTime;
        frameCount++;
    }
}

public static class SystemInfo
{
    /// <summary>
    /// Fixed values, since there is no graphics device here; Unity reports the real device and its
    /// memory.
    /// </summary>
    public static string graphicsDeviceName => "None";
    public static string graphicsDeviceVendor => "None";
    public static int graphicsMemorySize => 0;
    public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
    public static int processorCount => Environment.ProcessorCount;
    public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
}

/// <summary>Saved preferences, kept in memory for the run.</summary>
public static class PlayerPrefs
{
    private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

    public static bool HasKey(string key) => Values.ContainsKey(key);
    public static void DeleteKey(string key) => Values.Remove(key);
    public static void DeleteAll() => Values.Clear();
    public static void Save() { }

    public static void SetInt(string key, int value) => Values[key] = value;
    public static void SetFloat(string key, float value) => Values[key] = value;
    public static void SetString(string key, string value) => Values[key] = value;

    public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
}

/// <summary>The engine's log: written to the console and handed to Application.logMessageReceived.</summary>
public static class Debug
{
    private static void Write(LogType type, object message)
    {
        var text = message?.ToString() ?? "Null";
        (type == LogType.Log ? Console.Out : Console.Error).WriteLine("[" + type + "] " + text);
        Application.RaiseLog(text, type == LogType.Exception || type == LogType.Error ? Environment.StackTrace : "", type);
    }

    public static void Log(object message) => Write(LogType.Log, message);
    /// <summary>
    /// The context object is ignored. Unity uses it to select the object in the editor.
    /// </summary>
    public static void Log(object message, Object context) => Write(LogType.Log, message);
    public static void LogWarning(object message) => Write(LogType.Warning, message);
    public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
    public static void LogError(object message) => Write(LogType.Error, message);
    public static void LogError(object message, Object context) => Write(LogType.Error, message);
    public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
    public static void LogException(Exception exception) => Write(LogType.Exception, exception);
}
