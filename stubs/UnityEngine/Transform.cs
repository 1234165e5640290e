// Stand-in of the Unity engine: the transform hierarchy (parent, children, local and world position,
// rotation and scale), computing for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    private Transform _parent;
    internal readonly List<Transform> Children = new List<Transform>();
    private Vector3 _localPosition, _localScale = Vector3.one;
    private Quaternion _localRotation = Quaternion.identity;

    internal Transform() { }

    public Vector3 localPosition { get => _localPosition; set { _localPosition = value; hasChanged = true; } }
    public Quaternion localRotation { get => _localRotation; set { _localRotation = value; hasChanged = true; } }
    public Vector3 localScale { get => _localScale; set { _localScale = value; hasChanged = true; } }
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    public bool hasChanged { get; set; }

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
        set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent == null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

    public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 forward => rotation * Vector3.forward;

    public Matrix4x4 localToWorldMatrix
    {
        get
        {
            var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
            return _parent == null ? local : _parent.localToWorldMatrix * local;
        }
    }

    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

    public Vector3 TransformPoint(Vector3 p)
    {
        var local = localPosition + localRotation * Vector3.Scale(localScale, p);
        return _parent == null ? local : _parent.TransformPoint(local);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (_parent != null) p = _parent.InverseTransformPoint(p);
        var s = Quaternion.Inverse(localRotation) * (p - localPosition);
        return new Vector3(Div(s.x, localScale.x), Div(s.y, localScale.y), Div(s.z, localScale.z));
    }

    private static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public void Translate(Vector3 translation) => localPosition += localRotation * translation;

    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);

    #region Hierarchy

    public Transform parent { get => _parent; set => SetParent(value); }

    public Transform root => _parent == null ? this : _parent.root;

    public int childCount => Children.Count;

    public Transform GetChild(int index) => Children[index];

    /// <summary>The child of that name, or the descendant at that path ("a/b").</summary>
    public Transform Find(string path)
    {
        var t = this;
        foreach (var part in path.Split('/'))
            if ((t = t.Children.FirstOrDefault(c => c.name == part)) == null) return null;
        return t;
    }

    public Transform FindChild(string path) => Find(path);

    public void SetParent(Transform p) => SetParent(p, true);

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == _parent) return;
        for (var a = p; a != null; a = a._parent)
            if (a == this) throw new InvalidOperationException("A transform can't be its own ancestor.");
        bool wasActive = gameObject.activeInHierarchy;
        Vector3 worldPos = position, worldScale = lossyScale;
        Quaternion worldRot = rotation;
        _parent?.Children.Remove(this);
        _parent = p;
        p?.Children.Add(this);
        if (worldPositionStays)
        {
            position = worldPos;
            rotation = worldRot;
            var ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
        }
        // A child lives in its parent's scene.
        if (p != null) gameObject.KeepOnLoad(p.gameObject.KeptOnLoad);
        if (wasActive != gameObject.activeInHierarchy) EngineLoop.Refresh(gameObject);
    }

    /// <summary>
    /// Root transforms always give 0 here, and SetSiblingIndex below leaves them as they are,
    /// unlike Unity, where a root object has an index among the root objects of its scene and can
    /// be reordered there.
    /// </summary>
    public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        if (_parent == null) return;
        _parent.Children.Remove(this);
        _parent.Children.Insert(Math.Max(0, Math.Min(index, _parent.Children.Count)), this);
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

    internal void CopyLocalTo(Transform other)
    {
        other._localPosition = _localPosition;
        other._localRotation = _localRotation;
        other._localScale = _localScale;
    }

    /// <summary>Takes the place of <paramref name="old"/> in the hierarchy (when a game object gets a RectTransform).</summary>
    internal void AdoptHierarchyOf(Transform old)
    {
        _parent = old._parent;
        if (_parent != null) _parent.Children[_parent.Children.IndexOf(old)] = this;
        foreach (var c in old.Children) { c._parent = this; Children.Add(c); }
        old.Children.Clear();
    }

    /// <summary>Leaves the parent (when the game object is destroyed).</summary>
    internal void Detach()
    {
        _parent?.Children.Remove(this);
        _parent = null;
    }

    #endregion
}

/// <summary>A transform with a rectangle: anchors in the parent's rectangle, pivot and size.</summary>
public class RectTransform : Transform
{
    public enum Axis { Horizontal = 0, Vertical = 1 }
    public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

    private Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f), _sizeDelta = new Vector2(100, 100);

    internal RectTransform() { }

    private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

    /// <summary>Where the anchors put the pivot in the parent's space when anchoredPosition is zero.</summary>
    private Vector2 AnchorReference
    {
        get
        {
            var pr = ParentRect;
            var anchor = new Vector2(Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x), Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y));
            return pr.position + Vector2.Scale(pr.size, anchor);
        }
    }

    public Vector2 anchoredPosition
    {
        get => (Vector2)localPosition - AnchorReference;
        set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
    }

    public Vector3 anchoredPosition3D
    {
        get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
        set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
    }

    public Vector2 anchorMin { get => _anchorMin; set => KeepingPosition(() => _anchorMin = value); }
    public Vector2 anchorMax { get => _anchorMax; set => KeepingPosition(() => _anchorMax = value); }
    public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }

    public Vector2 pivot
    {
        get => _pivot;
        set
        {
            // The rectangle stays where it is: the position follows the pivot.
            var size = rect.size;
            var shift = Vector2.Scale(value - _pivot, size);
            var a = anchoredPosition;
            _pivot = value;
            anchoredPosition = a + shift;
        }
    }

    private void KeepingPosition(Action change)
    {
        var a = anchoredPosition;
        change();
        anchoredPosition = a;
    }

    /// <summary>The rectangle in local space, its origin at the pivot.</summary>
    public Rect rect
    {
        get
        {
            var pr = ParentRect;
            var size = Vector2.Scale(pr.size, _anchorMax - _anchorMin) + _sizeDelta;
            return new Rect(-Vector2.Scale(_pivot, size), size);
        }
    }

    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
        set
        {
            var d = value - offsetMin;
            _sizeDelta -= d;
            anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
        set
        {
            var d = value - offsetMax;
            _sizeDelta += d;
            anchoredPosition += Vector2.Scale(d, _pivot);
        }
    }

    public void GetWorldCorners(Vector3[] corners)
    {
        var r = rect;
        corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
        corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
        corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
        corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        int i = (int)axis;
        var parentSize = ParentRect.size;
        var d = _sizeDelta;
        var span = i == 0 ? parentSize.x * (_anchorMax.x - _anchorMin.x) : parentSize.y * (_anchorMax.y - _anchorMin.y);
        if (i == 0) d.x = size - span; else d.y = size - span;
        _sizeDelta = d;
    }

    public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
    {
        int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
        bool end = edge == Edge.Top || edge == Edge.Right;
        float anchor = end ? 1 : 0;
        var min = _anchorMin; var max = _anchorMax; var d = _sizeDelta; var a = anchoredPosition;
        if (axis == 0) { min.x = max.x = anchor; d.x = size; } else { min.y = max.y = anchor; d.y = size; }
        _anchorMin = min; _anchorMax = max; _sizeDelta = d;
        float p = axis == 0 ? _pivot.x : _pivot.y;
        float offset = end ? -inset - size * (1 - p) : inset + size * p;
        if (axis == 0) a.x = offset; else a.y = offset;
        anchoredPosition = a;
    }
}
