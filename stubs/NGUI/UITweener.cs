// Stand-in for NGUI's UITweener: the base of tweens. A tween runs while enabled, moving its factor
// from 0 to 1 (or back, played in reverse) over duration with the frame time, applying each value
// through OnUpdate; at the end it disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public AnimationCurve animationCurve;
    public float duration = 1f;

    /// <summary>Seconds to wait, each time the tween is enabled, before it starts moving.</summary>
    public float delay;

    /// <summary>Rewinds the tween each time it is enabled.</summary>
    public bool ResetOnEnable;

    private readonly List<EventDelegate> _onFinished = new List<EventDelegate>();

    private float _factor;
    private bool _forward = true;
    private float _wait;

    /// <summary>Samples the tween: 0 is the start value, 1 the end value.</summary>
    public void Sample(float factor, bool isFinished)
    {
        _factor = Mathf.Clamp01(factor);
        OnUpdate(_factor, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public virtual void Play(bool forward)
    {
        _forward = forward;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>Stops the tween where it is.</summary>
    public void Stop()
    {
        enabled = false;
    }

    /// <summary>Goes back to the start of the current direction and applies that value.</summary>
    public void ResetToBeginning()
    {
        Sample(_forward ? 0f : 1f, false);
    }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        _onFinished.Clear();
        AddOnFinished(del);
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        _onFinished.Add(new EventDelegate(del));
    }

    /// <summary>Makes the tween start from / end at the target's current value.</summary>
    public virtual void SetStartToCurrentValue()
    {
    }

    public virtual void SetEndToCurrentValue()
    {
    }

    /// <summary>Adds the tween to the object if it has none, and plays it forward from the start over duration.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        var tween = go.GetComponent<T>();
        if (tween == null)
        {
            tween = go.AddComponent<T>();
        }
        tween.duration = duration;
        tween._forward = true;
        tween._factor = 0f;
        tween.enabled = true;
        return tween;
    }

    protected virtual void OnEnable()
    {
        _wait = delay;
        if (ResetOnEnable)
        {
            ResetToBeginning();
        }
    }

    protected void Update()
    {
        if (_wait > 0f)
        {
            _wait -= Time.deltaTime;
            return;
        }
        float step = duration > 0f ? Time.deltaTime / duration : 1f;
        float factor = _forward ? _factor + step : _factor - step;
        bool finished = _forward ? factor >= 1f : factor <= 0f;
        Sample(factor, finished);
        if (finished)
        {
            enabled = false;
            EventDelegate.Execute(_onFinished);
        }
    }
}
