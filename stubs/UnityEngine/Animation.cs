// Stand-in of the Unity engine: animation. Nothing moves: animators and legacy animations hold the
// state and parameters set on them; curves evaluate for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

public struct Keyframe
{
    public Keyframe(float time, float value) : this(time, value, 0, 0) { }

    public Keyframe(float time, float value, float inTangent, float outTangent)
    {
        this.time = time;
        this.value = value;
        this.inTangent = inTangent;
        this.outTangent = outTangent;
    }

    public float time { get; set; }
    public float value { get; set; }
    public float inTangent { get; set; }
    public float outTangent { get; set; }
}

public class AnimationCurve
{
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

    public Keyframe[] keys { get; set; }

    /// <summary>The curve's value at <paramref name="time"/>: cubic Hermite between keys, clamped outside them.</summary>
    public float Evaluate(float time)
    {
        if (keys.Length == 0) return 0;
        if (time <= keys[0].time) return keys[0].value;
        if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
        int i = 1;
        while (keys[i].time < time) i++;
        Keyframe a = keys[i - 1], b = keys[i];
        float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
        return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
            + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
    }
}

public class AnimationClip : Object
{
    public float length { get; set; }
}

public class RuntimeAnimatorController : Object
{
    public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
}

public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

public class AnimatorControllerParameter
{
    public string name { get; set; }
    public AnimatorControllerParameterType type { get; set; }
}

public struct AnimatorStateInfo
{
    private readonly string _name;

    internal AnimatorStateInfo(string name, float normalizedTime)
    {
        _name = name;
        this.normalizedTime = normalizedTime;
    }

    public bool IsName(string name) => _name == name;

    /// <summary>
    /// The hash here is this stub's own, taken over the bare state name, so its values need not
    /// match Unity's, which hashes the layer-qualified path.
    /// </summary>
    public int fullPathHash => Animator.NameHash(_name);
    public float normalizedTime { get; }
}

/// <summary>A script on an animator state, told when the state is entered, updated and left.</summary>
public abstract class StateMachineBehaviour : ScriptableObject
{
    public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
}

public class Animator : Behaviour
{
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
    private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
    private string _state;
    private float _normalizedTime;

    public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
    public int parameterCount => parameters.Length;

    public void SetInteger(string name, int value) => _values[name] = value;
    public void SetBool(string name, bool value) => _values[name] = value;
    public bool GetBool(string name) => _values.TryGetValue(name, out var v) && v is bool b && b;

    public void Play(string stateName) { _state = stateName; _normalizedTime = 0; }
    public void Play(string stateName, int layer, float normalizedTime) { _state = stateName; _normalizedTime = normalizedTime; }
    public void Play(int stateNameHash, int layer, float normalizedTime)
    {
        lock (_names) _names.TryGetValue(stateNameHash, out _state);
        _normalizedTime = normalizedTime;
    }
    public void CrossFade(string stateName, float transitionDuration) { _state = stateName; _normalizedTime = 0; }
    public void Stop() { }
    public void Rebind() { _values.Clear(); _state = null; _normalizedTime = 0; }

    /// <summary>
    /// Time does not run the state on in this stub: normalizedTime stays at the value passed to
    /// Play (0 for Play(name) and CrossFade), while Unity advances it as the state plays.
    /// </summary>
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(_state, _normalizedTime);

    /// <summary>A state's hash; the name is kept so that a state played by hash is known by name.</summary>
    internal static int NameHash(string name)
    {
        if (name == null) return 0;
        int hash = 0;
        foreach (char c in name) hash = unchecked(hash * 31 + c);
        lock (_names) _names[hash] = name;
        return hash;
    }

    /// <summary>The state scripts of the controller: none here.</summary>
    public T GetBehaviour<T>() where T : StateMachineBehaviour => null;
}

public class AnimationState
{
    public float time { get; set; }
    public WrapMode wrapMode { get; set; }
}

/// <summary>The legacy animation component: its clips by name and the states played.</summary>
public class Animation : Behaviour
{
    private readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();
    private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

    /// <summary>
    /// No clip is ever added in this stub, so every name gives null and Play(name) returns false.
    /// </summary>
    public AnimationClip GetClip(string name) => _clips.TryGetValue(name, out var c) ? c : null;

    public AnimationState this[string name] => _states.TryGetValue(name, out var s) ? s : _states[name] = new AnimationState();

    /// <summary>
    /// Always reports success, whereas Unity's Play returns false when there is no default clip to
    /// play.
    /// </summary>
    public bool Play() => true;
    public bool Play(string animation) { _ = this[animation]; return GetClip(animation) != null; }
    public AnimationState PlayQueued(string animation, QueueMode queue) => this[animation];
}
