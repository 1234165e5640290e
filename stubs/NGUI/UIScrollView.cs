// Stand-in for NGUI's UIScrollView: scrolls its panel's content by moving the panel and shifting its
// clip offset back. Nothing is laid out here, so there is no position to reset.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    /// <summary>The point of the content kept in view when it is repositioned.</summary>
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

    public UIPanel panel => GetComponent<UIPanel>();

    public void ResetPosition()
    {
    }

    /// <summary>Moves the content by relative, in the panel's local units.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        var p = panel;
        if (p)
        {
            p.clipOffset -= new Vector2(relative.x, relative.y);
        }
    }
}
