// Stand-in for NGUI's UIPanel: a group of widgets. It clips nothing, so its view is the screen, in
// the root's units, moved by clipOffset.
using UnityEngine;

public class UIPanel : UIRect
{
    private float _alpha = 1f;

    /// <summary>Set with GlobalDepth to place the panel among all panels rather than its siblings.</summary>
    public bool HasGlobalDedth;

    public int GlobalDepth;

    public Vector2 clipOffset { get; set; }

    public override float alpha
    {
        get => _alpha;
        set => _alpha = value;
    }

    /// <summary>The panel's view: bottom-left, top-left, top-right, bottom-right, in local space.</summary>
    public Vector3[] localCorners
    {
        get
        {
            var half = GetViewSize() * 0.5f;
            var o = clipOffset;
            return new[]
            {
                new Vector3(o.x - half.x, o.y - half.y),
                new Vector3(o.x - half.x, o.y + half.y),
                new Vector3(o.x + half.x, o.y + half.y),
                new Vector3(o.x + half.x, o.y - half.y)
            };
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            var corners = localCorners;
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = transform.TransformPoint(corners[i]);
            }
            return corners;
        }
    }

    public float height => GetViewSize().y;

    /// <summary>Whether any part of the widget lies inside the panel's view.</summary>
    public bool IsVisible(UIWidget w)
    {
        var view = localCorners;
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        foreach (var c in w.worldCorners)
        {
            var p = transform.InverseTransformPoint(c);
            minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
            minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
        }
        return maxX >= view[0].x && minX <= view[2].x && maxY >= view[0].y && minY <= view[2].y;
    }

    /// <summary>The size of the view: the screen in the root's units.</summary>
    public Vector2 GetViewSize()
    {
        var size = NGUITools.screenSize;
        var r = root;
        return r ? size * r.GetPixelSizeAdjustment(Screen.height) : size;
    }
}
