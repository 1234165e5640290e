// Stand-in of the Unity engine: calls into Android's Java side. There is no Java side here but the
// store plugin's stand-in (AndroidStore): other calls do nothing; one that returns a Java object
// returns another such inert object, others the default.
using System;

namespace UnityEngine;

public class AndroidJavaObject : IDisposable
{
    private readonly string _className;

    public AndroidJavaObject(string className, params object[] args) { _className = className; }

    private static T Default<T>() =>
        typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject("") : default;

    public void Call(string methodName, params object[] args) { }
    public T Call<T>(string methodName, params object[] args) => Default<T>();
    public void CallStatic(string methodName, params object[] args) => CallStatic<object>(methodName, args);
    public T CallStatic<T>(string methodName, params object[] args) =>
        _className == AndroidStore.ClassName ? (T)AndroidStore.Call(methodName, args) : Default<T>();
    public T Get<T>(string fieldName) => Default<T>();
    public T GetStatic<T>(string fieldName) => Default<T>();
    public void Set<T>(string fieldName, T value) { }
    public void Dispose() { }
}

public class AndroidJavaClass : AndroidJavaObject
{
    public AndroidJavaClass(string className) : base(className) { }
}

public static class AndroidJNI
{
    public static int AttachCurrentThread() => 0;
}
