// Stand-in for NGUI's TweenColor: tweens the colour of the widget on its object, or else of its
// renderer's material.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    public Color value
    {
        get
        {
            var widget = GetComponent<UIWidget>();
            if (widget)
            {
                return widget.color;
            }
            var r = GetComponent<Renderer>();
            return r ? r.material.color : Color.white;
        }
        set
        {
            var widget = GetComponent<UIWidget>();
            if (widget)
            {
                widget.color = value;
                return;
            }
            var r = GetComponent<Renderer>();
            if (r)
            {
                r.material.color = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Color.Lerp(from, to, factor);
    }

    /// <summary>Tweens from the current colour to color; a duration of 0 or less sets it at once.</summary>
    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        var tween = Begin<TweenColor>(go, duration);
        tween.from = tween.value;
        tween.to = color;
        if (duration <= 0f)
        {
            tween.Sample(1f, true);
            tween.enabled = false;
        }
        return tween;
    }
}
