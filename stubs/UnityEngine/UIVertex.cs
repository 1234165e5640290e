// Stand-in of the Unity engine: UI mesh vertices, text glyph metrics, rectangle paddings and the
// record of which rect properties a layout drives.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public struct UIVertex
{
    public Vector3 position;
    public Vector3 normal;
    public Vector4 tangent;
    public Color32 color;
    public Vector2 uv0;
    public Vector2 uv1;

    public static UIVertex simpleVert => new UIVertex
    {
        position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1), color = new Color32(255, 255, 255, 255),
    };
}

/// <summary>Where a glyph sits in the font texture and how far the pen moves after it.</summary>
public struct CharacterInfo
{
    public int minX, maxX, minY, maxY, advance;
    public Vector2 uvTopLeft, uvTopRight, uvBottomLeft, uvBottomRight;
}

public struct UICharInfo
{
    public Vector2 cursorPos;
    public float charWidth;
}

public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

public struct TextGenerationSettings
{
    public Font font;
    public int fontSize;
    public Vector2 generationExtents;
}

/// <summary>Lays text out into glyph quads. No font is rasterised here, so it lays out nothing.</summary>
public class TextGenerator
{
    public IList<UIVertex> verts { get; } = new List<UIVertex>();
    public IList<UICharInfo> characters { get; } = new List<UICharInfo>();

    public bool Populate(string str, TextGenerationSettings settings) => true;
}

public class RectOffset
{
    public RectOffset() { }
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

    public int left { get; set; }
    public int right { get; set; }
    public int top { get; set; }
    public int bottom { get; set; }
    public int horizontal => left + right;
    public int vertical => top + bottom;
}

[Flags]
public enum DrivenTransformProperties
{
    None = 0, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPosition = 6, AnchorMinX = 128, AnchorMinY = 256,
    AnchorMaxX = 512, AnchorMaxY = 1024, Anchors = 1920, SizeDeltaX = 4096, SizeDeltaY = 8192, SizeDelta = 12288, PivotX = 16384, PivotY = 32768,
}

/// <summary>Records the rect properties a layout drives (the editor greys them out); nothing else.</summary>
public struct DrivenRectTransformTracker
{
    public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
    public void Clear() { }
}

public interface ISerializationCallbackReceiver
{
    void OnBeforeSerialize();
    void OnAfterDeserialize();
}

/// <summary>Raised when a destroyed engine object is used.</summary>
public class MissingReferenceException : Exception
{
    public MissingReferenceException(string message) : base(message) { }
}
