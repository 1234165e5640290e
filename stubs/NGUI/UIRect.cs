// Stand-in for NGUI's UIRect: the base of widgets and panels. It keeps its anchors as set and lays
// nothing out; Start and Update hand on to OnStart and OnUpdate, and Update tells when it has moved.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    /// <summary>One side's anchor: the object it follows and the offsets from it.</summary>
    public class AnchorPoint
    {
        public Transform target;
        public UIRect rect;
        public float relative;
        public int absolute;

        /// <summary>
        /// Takes the nearest of the target's start, middle and end, given the distance to each, as
        /// the relative point and that distance as the offset.
        /// </summary>
        public void SetToNearest(float toStart, float toMiddle, float toEnd)
        {
            float nearest = Mathf.Min(toStart, Mathf.Min(toMiddle, toEnd));
            relative = nearest == toStart ? 0f : nearest == toMiddle ? 0.5f : 1f;
            absolute = Mathf.RoundToInt(nearest);
        }
    }

    public enum AnchorUpdate
    {
        OnEnable,
        OnUpdate,
        OnStart
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    /// <summary>Raised when the rectangle's width or height changes.</summary>
    public event Action OnSizeChanged;

    /// <summary>Raised by Update when the rectangle has moved since the last frame.</summary>
    public event Action OnPositionChanged;

    private Vector3? _lastPosition;

    public abstract float alpha { get; set; }

    /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
    public abstract Vector3[] worldCorners { get; }

    public UIRoot root => GetComponentInParent<UIRoot>();

    public bool isAnchored => leftAnchor.target || rightAnchor.target || bottomAnchor.target || topAnchor.target;

    /// <summary>Anchors every side to the target with the given offsets.</summary>
    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        var target = go ? go.transform : null;
        Set(leftAnchor, target, 0f, left);
        Set(rightAnchor, target, 1f, right);
        Set(bottomAnchor, target, 0f, bottom);
        Set(topAnchor, target, 1f, top);
    }

    public void ResetAnchors()
    {
    }

    public void UpdateAnchors()
    {
    }

    public void ResetAndUpdateAnchors()
    {
        ResetAnchors();
        UpdateAnchors();
    }

    protected void RaiseSizeChanged()
    {
        OnSizeChanged?.Invoke();
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    protected void Start()
    {
        OnStart();
    }

    public void Update()
    {
        var position = transform.position;
        bool moved = _lastPosition.HasValue && _lastPosition.Value != position;
        _lastPosition = position;
        if (moved)
        {
            OnPositionChanged?.Invoke();
        }
        OnUpdate();
    }

    private static void Set(AnchorPoint point, Transform target, float relative, int absolute)
    {
        point.target = target;
        point.rect = target ? target.GetComponent<UIRect>() : null;
        point.relative = relative;
        point.absolute = absolute;
    }
}
