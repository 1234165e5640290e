// Stand-in of the Unity engine: UI graphics (images, raw images, text) and the mesh they build.
// Nothing is drawn: a graphic holds its colour, material, sprite, texture or text; the engine never
// asks it for its mesh.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

/// <summary>The vertices and triangles of a UI mesh.</summary>
public class VertexHelper
{
    private readonly List<UIVertex> _vertices = new List<UIVertex>();
    private readonly List<int> _indices = new List<int>();

    public int currentVertCount => _vertices.Count;

    public void Clear()
    {
        _vertices.Clear();
        _indices.Clear();
    }

    public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = _vertices[i];
    public void SetUIVertex(UIVertex vertex, int i) => _vertices[i] = vertex;

    public void AddVert(UIVertex v) => _vertices.Add(v);

    public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
    {
        var v = UIVertex.simpleVert;
        v.position = position;
        v.color = color;
        v.uv0 = uv0;
        AddVert(v);
    }

    public void AddTriangle(int idx0, int idx1, int idx2) => _indices.AddRange(new[] { idx0, idx1, idx2 });

    public void AddUIVertexQuad(UIVertex[] verts)
    {
        int start = currentVertCount;
        for (int i = 0; i < 4; i++) AddVert(verts[i]);
        AddTriangle(start, start + 1, start + 2);
        AddTriangle(start + 2, start + 3, start);
    }

    /// <summary>Adds vertices given three per triangle.</summary>
    public void AddUIVertexTriangleStream(List<UIVertex> verts)
    {
        int start = currentVertCount;
        _vertices.AddRange(verts);
        for (int i = 0; i < verts.Count; i++) _indices.Add(start + i);
    }

    /// <summary>Gives the mesh as three vertices per triangle.</summary>
    public void GetUIVertexStream(List<UIVertex> stream)
    {
        stream.Clear();
        foreach (var i in _indices) stream.Add(_vertices[i]);
    }
}

public interface IMeshModifier
{
    void ModifyMesh(VertexHelper verts);
}

public interface ICanvasRaycastFilter
{
    bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
}

public abstract class Graphic : UIBehaviour
{
    [SerializeField] private Color m_Color = Color.white;
    [SerializeField] private Material m_Material;

    public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
    public virtual Material material { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    /// <summary>
    /// A fixed 1 in this stub, unlike Unity, which works it out from the canvas's reference pixels
    /// per unit and, for an image, the sprite's pixels per unit.
    /// </summary>
    public float pixelsPerUnit => 1;

    // Dirty marks ask for a new mesh or layout at the next draw; there is no draw here.
    public virtual void SetVerticesDirty() { }
    public virtual void SetLayoutDirty() { }
    public virtual void SetMaterialDirty() { }
    public virtual void SetAllDirty() { }

    protected virtual void OnPopulateMesh(VertexHelper vh)
    {
        var r = GetPixelAdjustedRect();
        vh.Clear();
        vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0));
        vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
        vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1));
        vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);
    }

    /// <summary>
    /// Empty in this stub, unlike Unity, where it runs OnPopulateMesh and the mesh modifiers and
    /// hands the mesh to the canvas renderer.
    /// </summary>
    protected virtual void UpdateGeometry() { }

    /// <summary>
    /// The rect is returned as it is and points are not moved, unlike Unity, which snaps both to
    /// whole pixels when the canvas is pixel perfect.
    /// </summary>
    public Rect GetPixelAdjustedRect() => rectTransform.rect;
    public Vector2 PixelAdjustPoint(Vector2 point) => point;
}

public abstract class MaskableGraphic : Graphic
{
    public bool maskable { get; set; } = true;
}

public class Image : MaskableGraphic
{
    public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
    public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

    [SerializeField] private Sprite m_Sprite;

    public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
    public Sprite overrideSprite { get; set; }
    public Type type { get; set; }
    public bool preserveAspect { get; set; }
    public FillMethod fillMethod { get; set; }
    public float fillAmount { get; set; } = 1;
    public bool fillClockwise { get; set; } = true;

    /// <summary>Sizes the rect to the sprite's pixel size.</summary>
    public void SetNativeSize()
    {
        var s = overrideSprite ?? sprite;
        if (s != null) rectTransform.sizeDelta = s.rect.size;
    }
}

public class RawImage : MaskableGraphic
{
    public Texture texture { get; set; }
    public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
}

public class Text : MaskableGraphic, ILayoutElement
{
    [SerializeField] protected string m_Text = "";
    protected bool m_DisableFontTextureRebuiltCallback;

    public virtual string text { get => m_Text; set { m_Text = value ?? ""; SetVerticesDirty(); } }
    public Font font { get; set; }
    public int fontSize { get; set; } = 14;
    public FontStyle fontStyle { get; set; }
    public TextAnchor alignment { get; set; }
    public float lineSpacing { get; set; } = 1;
    public bool supportRichText { get; set; } = true;
    public HorizontalWrapMode horizontalOverflow { get; set; }
    public VerticalWrapMode verticalOverflow { get; set; }
    public TextGenerator cachedTextGenerator { get; } = new TextGenerator();

    // No glyphs are measured here: the preferred size is that of an empty text.
    public virtual float minWidth => 0;
    public virtual float preferredWidth => 0;
    public virtual float flexibleWidth => -1;
    public virtual float minHeight => 0;
    public virtual float preferredHeight => 0;
    public virtual float flexibleHeight => -1;

    public virtual void CalculateLayoutInputHorizontal() { }
    public virtual void CalculateLayoutInputVertical() { }

    public TextGenerationSettings GetGenerationSettings(Vector2 extents) =>
        new TextGenerationSettings { font = font, fontSize = fontSize, generationExtents = extents };

    public static Vector2 GetTextAnchorPivot(TextAnchor anchor) =>
        new Vector2((int)anchor % 3 * 0.5f, 1 - (int)anchor / 3 * 0.5f);
}

/// <summary>A component that changes the mesh of the graphic on its object.</summary>
public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
{
    public Graphic graphic => GetComponent<Graphic>();

    public abstract void ModifyMesh(VertexHelper vh);
}

public class Shadow : BaseMeshEffect
{
    public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
    public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
    public bool useGraphicAlpha { get; set; } = true;

    /// <summary>
    /// Leaves the mesh unchanged in this stub, unlike Unity, which adds an offset, tinted copy of
    /// the vertices, so Outline draws nothing extra either.
    /// </summary>
    public override void ModifyMesh(VertexHelper vh) { }
}

public class Outline : Shadow { }
