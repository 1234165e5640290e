// Stand-in of the Unity engine: what a coroutine may yield (run by EngineLoop).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction { }

/// <summary>A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits for.</summary>
public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour Owner;
    internal readonly IEnumerator Routine;
    internal readonly string MethodName;
    internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
    internal object Waiting;
    internal int YieldFrame;
    internal float ResumeAt;
    internal bool Done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
    {
        Owner = owner;
        Routine = routine;
        MethodName = methodName;
        Stack.Push(routine);
    }
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float Seconds;
    public WaitForSeconds(float seconds) { Seconds = seconds; }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }

public sealed class WaitForFixedUpdate : YieldInstruction { }

/// <summary>A wait the coroutine checks every frame until keepWaiting is false.</summary>
public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() { }
}

/// <summary>Work that finishes later (a scene load); a coroutine yielding it waits until isDone.</summary>
public class AsyncOperation : YieldInstruction
{
    public bool isDone { get; internal set; }
}
