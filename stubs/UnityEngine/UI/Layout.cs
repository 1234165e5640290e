// Stand-in of the Unity engine: UI layout. Layout elements report their sizes; a forced rebuild
// asks every element of a rect for its sizes and then every controller to place its children.
// Marked rebuilds would run before the next draw, and there is none.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public interface ILayoutElement
{
    void CalculateLayoutInputHorizontal();
    void CalculateLayoutInputVertical();
    float minWidth { get; }
    float preferredWidth { get; }
    float flexibleWidth { get; }
    float minHeight { get; }
    float preferredHeight { get; }
    float flexibleHeight { get; }
}

public interface ILayoutController
{
    void SetLayoutHorizontal();
    void SetLayoutVertical();
}

public interface ILayoutGroup : ILayoutController { }

public interface ILayoutSelfController : ILayoutController { }

public interface ILayoutIgnorer
{
    bool ignoreLayout { get; }
}

public static class CanvasUpdateRegistry
{
    internal static bool Rebuilding;

    public static bool IsRebuildingLayout() => Rebuilding;
}

public static class LayoutRebuilder
{
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
    {
        if (!layoutRoot) return;
        var tree = layoutRoot.gameObject.SelfAndDescendants(includeInactive: false).ToList();
        var components = tree.SelectMany(g => g.Components).Where(c => !(c is Behaviour b) || b.enabled).ToList();
        var elements = components.OfType<ILayoutElement>().Reverse().ToList();
        var controllers = components.OfType<ILayoutController>().ToList();
        CanvasUpdateRegistry.Rebuilding = true;
        try
        {
            foreach (var e in elements) e.CalculateLayoutInputHorizontal();
            foreach (var c in controllers) c.SetLayoutHorizontal();
            foreach (var e in elements) e.CalculateLayoutInputVertical();
            foreach (var c in controllers) c.SetLayoutVertical();
        }
        finally
        {
            CanvasUpdateRegistry.Rebuilding = false;
        }
    }

    public static void MarkLayoutForRebuild(RectTransform rect) { }
}

/// <summary>The sizes a rect's layout elements ask for: the largest each of them gives.</summary>
public static class LayoutUtility
{
    /// <summary>
    /// Takes the largest value of all enabled elements, negative ones included, so a LayoutElement
    /// left at -1 on its own gives -1. Unity skips values below zero, falls back to 0, and uses
    /// only the elements with the highest layoutPriority, which this stub has no notion of.
    /// </summary>
    private static float Get(RectTransform rect, System.Func<ILayoutElement, float> size) =>
        rect == null ? 0 : rect.GetComponents<ILayoutElement>().Where(e => !(e is Behaviour b) || b.enabled).Select(size).DefaultIfEmpty(0).Max();

    public static float GetMinSize(RectTransform rect, int axis) =>
        Get(rect, e => axis == 0 ? e.minWidth : e.minHeight);

    public static float GetPreferredSize(RectTransform rect, int axis) =>
        Mathf.Max(GetMinSize(rect, axis), Get(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));

    public static float GetFlexibleSize(RectTransform rect, int axis) =>
        Get(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);
}

public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
{
    [SerializeField] private bool m_IgnoreLayout;
    [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;

    public virtual bool ignoreLayout { get => m_IgnoreLayout; set { m_IgnoreLayout = value; SetDirty(); } }
    public virtual float minWidth { get => m_MinWidth; set { m_MinWidth = value; SetDirty(); } }
    public virtual float minHeight { get => m_MinHeight; set { m_MinHeight = value; SetDirty(); } }
    public virtual float preferredWidth { get => m_PreferredWidth; set { m_PreferredWidth = value; SetDirty(); } }
    public virtual float preferredHeight { get => m_PreferredHeight; set { m_PreferredHeight = value; SetDirty(); } }
    public virtual float flexibleWidth { get => m_FlexibleWidth; set { m_FlexibleWidth = value; SetDirty(); } }
    public virtual float flexibleHeight { get => m_FlexibleHeight; set { m_FlexibleHeight = value; SetDirty(); } }

    public virtual void CalculateLayoutInputHorizontal() { }
    public virtual void CalculateLayoutInputVertical() { }

    protected void SetDirty()
    {
        if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }
}

/// <summary>Base of the components that place their children.</summary>
public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
{
    [SerializeField] protected RectOffset m_Padding = new RectOffset();
    [SerializeField] protected TextAnchor m_ChildAlignment;

    private readonly List<RectTransform> _rectChildren = new List<RectTransform>();
    private Vector2 _totalMin, _totalPreferred, _totalFlexible;

    public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
    public TextAnchor childAlignment { get => m_ChildAlignment; set { m_ChildAlignment = value; SetDirty(); } }

    protected RectTransform rectTransform => transform as RectTransform;

    /// <summary>The active children that take part in the layout (filled by CalculateLayoutInputHorizontal).</summary>
    protected List<RectTransform> rectChildren => _rectChildren;

    public virtual float minWidth => _totalMin.x;
    public virtual float preferredWidth => _totalPreferred.x;
    public virtual float flexibleWidth => _totalFlexible.x;
    public virtual float minHeight => _totalMin.y;
    public virtual float preferredHeight => _totalPreferred.y;
    public virtual float flexibleHeight => _totalFlexible.y;

    public virtual void CalculateLayoutInputHorizontal()
    {
        _rectChildren.Clear();
        foreach (Transform child in transform)
        {
            if (!(child is RectTransform rect) || !child.gameObject.activeInHierarchy) continue;
            if (child.GetComponents<ILayoutIgnorer>().Any(i => i.ignoreLayout)) continue;
            _rectChildren.Add(rect);
        }
    }

    public abstract void CalculateLayoutInputVertical();
    public abstract void SetLayoutHorizontal();
    public abstract void SetLayoutVertical();

    protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
    {
        _totalMin[axis] = totalMin;
        _totalPreferred[axis] = totalPreferred;
        _totalFlexible[axis] = totalFlexible;
    }

    /// <summary>Places a child at <paramref name="pos"/> from the group's top-left edge along the axis, with that size.</summary>
    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
    {
        if (rect == null) return;
        var edge = axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top;
        rect.SetInsetAndSizeFromParentEdge(edge, pos, size);
    }

    protected void SetDirty()
    {
        if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    }
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    [SerializeField] protected float m_Spacing;
    [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;

    public float spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
    public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set { m_ChildForceExpandWidth = value; SetDirty(); } }
    public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set { m_ChildForceExpandHeight = value; SetDirty(); } }

    /// <summary>The group's size on an axis: along its own direction the children's preferred sizes with spacing, across it the largest.</summary>
    protected void CalcAlongAxis(int axis, bool isVertical)
    {
        var sizes = rectChildren.Select(c => LayoutUtility.GetPreferredSize(c, axis)).ToList();
        float pad = axis == 0 ? padding.horizontal : padding.vertical;
        float total = (axis == 1) == isVertical
            ? pad + sizes.Sum() + spacing * System.Math.Max(0, sizes.Count - 1)
            : pad + sizes.DefaultIfEmpty(0).Max();
        SetLayoutInputForAxis(total, total, 0, axis);
    }

    /// <summary>Places the children on an axis: one after another along the group's direction, side by side across it (filling the group when forced to expand).</summary>
    protected void SetChildrenAlongAxis(int axis, bool isVertical)
    {
        float start = axis == 0 ? padding.left : padding.top;
        if ((axis == 1) == isVertical)
        {
            foreach (var child in rectChildren)
            {
                var size = LayoutUtility.GetPreferredSize(child, axis);
                SetChildAlongAxis(child, axis, start, size);
                start += size + spacing;
            }
            return;
        }
        bool expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
        float free = rectTransform.rect.size[axis] - (axis == 0 ? padding.horizontal : padding.vertical);
        foreach (var child in rectChildren)
            SetChildAlongAxis(child, axis, start, expand ? free : LayoutUtility.GetPreferredSize(child, axis));
    }
}

/// <summary>Places its children in a row: each at its preferred width, spacing between them.</summary>
public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        var widths = rectChildren.Select(c => LayoutUtility.GetPreferredSize(c, 0)).ToList();
        var total = padding.horizontal + widths.Sum() + spacing * System.Math.Max(0, widths.Count - 1);
        SetLayoutInputForAxis(total, total, 0, 0);
    }

    public override void CalculateLayoutInputVertical()
    {
        var height = padding.vertical + rectChildren.Select(c => LayoutUtility.GetPreferredSize(c, 1)).DefaultIfEmpty(0).Max();
        SetLayoutInputForAxis(height, height, 0, 1);
    }

    /// <summary>
    /// Each child gets exactly its preferred width from padding.left onward, and childAlignment and
    /// flexible sizes are ignored. Unity shares spare width out among the children when
    /// childForceExpandWidth or flexible widths ask for it, and it aligns the row by
    /// childAlignment.
    /// </summary>
    public override void SetLayoutHorizontal()
    {
        float pos = padding.left;
        foreach (var child in rectChildren)
        {
            var width = LayoutUtility.GetPreferredSize(child, 0);
            SetChildAlongAxis(child, 0, pos, width);
            pos += width + spacing;
        }
    }

    public override void SetLayoutVertical()
    {
        foreach (var child in rectChildren)
            SetChildAlongAxis(child, 1, padding.top, childForceExpandHeight ? rectTransform.rect.height - padding.vertical : LayoutUtility.GetPreferredSize(child, 1));
    }
}

/// <summary>Scales a canvas for the screen; holds its reference resolution.</summary>
public class CanvasScaler : UIBehaviour
{
    /// <summary>
    /// Only holds the value in this stub, unlike Unity, where the scaler sets the canvas's scale
    /// factor from the screen size and this resolution.
    /// </summary>
    public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
}
