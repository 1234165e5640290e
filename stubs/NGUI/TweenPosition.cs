// Stand-in for NGUI's TweenPosition: tweens its object's position (local, or world with
// worldSpace) from one point to another.
using UnityEngine;

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;

    public Vector3 value
    {
        get => worldSpace ? transform.position : transform.localPosition;
        set
        {
            if (worldSpace)
            {
                transform.position = value;
            }
            else
            {
                transform.localPosition = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Vector3.Lerp(from, to, factor);
    }

    /// <summary>Tweens the object from where it is to pos; a duration of 0 or less puts it there at once.</summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        var tween = Begin<TweenPosition>(go, duration);
        tween.from = tween.value;
        tween.to = pos;
        if (duration <= 0f)
        {
            tween.Sample(1f, true);
            tween.enabled = false;
        }
        return tween;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, AnimationCurve curve)
    {
        var tween = Begin(go, duration, pos);
        tween.animationCurve = curve;
        return tween;
    }
}
