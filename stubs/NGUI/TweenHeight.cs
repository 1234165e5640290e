// Stand-in for NGUI's TweenHeight: tweens the height of the widget on its object.
using UnityEngine;

public class TweenHeight : UITweener
{
    public int from = 100;
    public int to = 100;

    public int value
    {
        get
        {
            var widget = GetComponent<UIWidget>();
            return widget ? widget.height : 0;
        }
        set
        {
            var widget = GetComponent<UIWidget>();
            if (widget)
            {
                widget.height = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.RoundToInt(Mathf.Lerp(from, to, factor));
    }

    /// <summary>Tweens the widget from its height to height; a duration of 0 or less sets it at once.</summary>
    public static TweenHeight Begin(UIWidget widget, float duration, int height)
    {
        var tween = Begin<TweenHeight>(widget.gameObject, duration);
        tween.from = widget.height;
        tween.to = height;
        if (duration <= 0f)
        {
            tween.Sample(1f, true);
            tween.enabled = false;
        }
        return tween;
    }
}
