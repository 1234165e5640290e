// Stand-in for NGUI's NGUIMath: the pivot and texture-coordinate helpers the game uses.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>Where the pivot sits in a rectangle, from (0, 0) at the bottom left to (1, 1) at the top right.</summary>
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        var v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom)
        {
            v.x = 0.5f;
        }
        else if (pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight)
        {
            v.x = 1f;
        }
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right)
        {
            v.y = 0.5f;
        }
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top)
        {
            v.y = 1f;
        }
        return v;
    }

    /// <summary>Turns a rectangle in pixels into texture coordinates (fractions of the texture).</summary>
    public static void ConvertToTexCoords(ref Rect rect, int width, int height)
    {
        if (width != 0 && height != 0)
        {
            rect = new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
        }
    }
}
