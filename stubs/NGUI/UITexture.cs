// Stand-in for NGUI's UITexture: a widget showing a texture, keeping the texture and its uv
// rectangle as set.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    public Texture mainTexture { get; set; }

    /// <summary>The part of the texture shown, in texture coordinates.</summary>
    public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
}
