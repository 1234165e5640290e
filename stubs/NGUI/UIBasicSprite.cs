// Stand-in for NGUI's UIBasicSprite: the base of sprites and textures, keeping its fill type and
// flip as set.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
        Advanced
    }

    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both
    }

    public Type type { get; set; }

    public Flip flip { get; set; }

    /// <summary>World units per source pixel.</summary>
    public virtual float pixelSize => 1f;

    public virtual bool premultipliedAlpha => false;

    /// <summary>The colour the geometry is drawn with: the widget's colour.</summary>
    protected Color32 drawingColor => color;

    /// <summary>Adds one quad covering v (left, bottom, right, top) with texture coordinates u.</summary>
    protected void SimpleFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Color32 c, ref Vector4 v, ref Rect u)
    {
        verts.Add(new Vector3(v.x, v.y));
        verts.Add(new Vector3(v.x, v.w));
        verts.Add(new Vector3(v.z, v.w));
        verts.Add(new Vector3(v.z, v.y));
        uvs.Add(new Vector2(u.xMin, u.yMin));
        uvs.Add(new Vector2(u.xMin, u.yMax));
        uvs.Add(new Vector2(u.xMax, u.yMax));
        uvs.Add(new Vector2(u.xMax, u.yMin));
        for (int i = 0; i < 4; i++)
        {
            cols.Add(c);
        }
    }
}
