// Stand-in for NGUI's UIWidget: a rectangle with a size, pivot, colour, depth and HSV shift that
// keeps what is set on it and draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public delegate void OnDimensionsChanged();

    /// <summary>Called when the widget's width or height changes.</summary>
    public OnDimensionsChanged onChange;

    public bool autoResizeBoxCollider;

    protected int mWidth = 100;
    protected int mHeight = 100;
    protected bool mChanged = true;

    /// <summary>The part of the widget that is drawn, as fractions: left, bottom, right, top.</summary>
    protected Vector4 mDrawRegion = new Vector4(0f, 0f, 1f, 1f);

    private Color _color = Color.white;
    private Pivot _pivot = Pivot.Center;
    private Vector3 _hsv = UIGeometry.HSVzero;

    public Color color
    {
        get => _color;
        set
        {
            _color = value;
            mChanged = true;
        }
    }

    public override float alpha
    {
        get => _color.a;
        set => color = new Color(_color.r, _color.g, _color.b, value);
    }

    /// <summary>Hue shift, saturation and value factors; UIGeometry.HSVzero leaves the colours as they are.</summary>
    public Vector3 Hsv
    {
        get => _hsv;
        set
        {
            _hsv = value;
            mChanged = true;
        }
    }

    public int depth { get; set; }

    public Pivot pivot
    {
        get => _pivot;
        set => _pivot = value;
    }

    /// <summary>Where the pivot sits in the widget, from (0, 0) at the bottom left to (1, 1) at the top right.</summary>
    public Vector2 pivotOffset => NGUIMath.GetPivotOffset(_pivot);

    public int width
    {
        get => mWidth;
        set => SetDimensions(value, mHeight);
    }

    public int height
    {
        get => mHeight;
        set => SetDimensions(mWidth, value);
    }

    public Vector2 localSize => new Vector2(mWidth, mHeight);

    public virtual int minWidth => 0;

    public virtual int minHeight => 0;

    public virtual Vector4 border
    {
        get => Vector4.zero;
        set { }
    }

    public virtual Material material { get; set; }

    /// <summary>The drawn rectangle in local space: left, bottom, right, top.</summary>
    public virtual Vector4 drawingDimensions
    {
        get
        {
            var offset = pivotOffset;
            float left = -offset.x * mWidth;
            float bottom = -offset.y * mHeight;
            return new Vector4(left, bottom, left + mWidth, bottom + mHeight);
        }
    }

    public UIPanel panel => GetComponentInParent<UIPanel>();

    public override Vector3[] worldCorners
    {
        get
        {
            var offset = pivotOffset;
            float left = -offset.x * mWidth;
            float bottom = -offset.y * mHeight;
            float right = left + mWidth;
            float top = bottom + mHeight;
            return new[]
            {
                transform.TransformPoint(new Vector3(left, bottom)),
                transform.TransformPoint(new Vector3(left, top)),
                transform.TransformPoint(new Vector3(right, top)),
                transform.TransformPoint(new Vector3(right, bottom))
            };
        }
    }

    public Vector3 worldCenter
    {
        get
        {
            var corners = worldCorners;
            return Vector3.Lerp(corners[0], corners[2], 0.5f);
        }
    }

    public void SetDimensions(int w, int h)
    {
        if (w == mWidth && h == mHeight)
        {
            return;
        }
        mWidth = w;
        mHeight = h;
        mChanged = true;
        onChange?.Invoke();
        RaiseSizeChanged();
    }

    /// <summary>Sizes the widget to its content's own pixel size; a plain widget has none.</summary>
    public virtual void MakePixelPerfect()
    {
    }

    /// <summary>Fits the object's collider to the widget; there is no physics here.</summary>
    public void ResizeCollider()
    {
    }

    /// <summary>Adds the widget's geometry to the lists; a plain widget has none.</summary>
    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
    }
}
