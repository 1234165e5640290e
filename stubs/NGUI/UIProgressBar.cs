// Stand-in for NGUI's UIProgressBar: keeps its fill direction; there is nothing to redraw.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public enum FillDirection
    {
        LeftToRight,
        RightToLeft
    }

    private float _value;

    public FillDirection fillDirection { get; set; }

    /// <summary>How full the bar is, from 0 to 1.</summary>
    public float value { get => _value; set => _value = Mathf.Clamp01(value); }

    /// <summary>Redraws the bar at once; a plain bar draws nothing.</summary>
    public void ForceUpdate()
    {
    }
}
