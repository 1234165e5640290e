// Stand-in of the Unity engine: events that scripts and UI controls raise, with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

public abstract class UnityEventBase
{
    private protected readonly List<Delegate> Listeners = new List<Delegate>();

    public void RemoveAllListeners() => Listeners.Clear();
}

[Serializable]
public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => Listeners.Add(call);
    /// <summary>
    /// This removes only one of duplicate adds; Unity removes every match.
    /// </summary>
    public void RemoveListener(UnityAction call) => Listeners.Remove(call);

    public void Invoke()
    {
        foreach (UnityAction call in Listeners.ToArray()) call();
    }
}

[Serializable]
public abstract class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
    public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);

    public void Invoke(T0 arg0)
    {
        foreach (UnityAction<T0> call in Listeners.ToArray()) call(arg0);
    }
}
