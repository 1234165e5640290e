// Stand-in for NGUI's UIGeometry, as far as the game uses it: the neutral HSV shift.
using UnityEngine;

public static class UIGeometry
{
    /// <summary>No hue shift, full saturation and value: the widget's colours as they are.</summary>
    public static readonly Vector3 HSVzero = new Vector3(0f, 1f, 1f);
}
