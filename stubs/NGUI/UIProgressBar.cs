// Stand-in for NGUI's UIProgressBar: keeps its fill direction; there is nothing to redraw.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public enum FillDirection
    {
        LeftToRight,
        RightToLeft
    }

    public FillDirection fillDirection { get; set; }

    /// <summary>Redraws the bar at once; a plain bar draws nothing.</summary>
    public void ForceUpdate()
    {
    }
}
