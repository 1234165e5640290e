// Stand-in for NGUI's UISprite: a sprite from an atlas, keeping the atlas and sprite name set on it.
public class UISprite : UIBasicSprite
{
    public UIAtlas atlas { get; set; }

    public string spriteName { get; set; }

    /// <summary>The atlas's entry for the sprite name, or null.</summary>
    public UISpriteData GetAtlasSprite()
    {
        return atlas ? atlas.GetSprite(spriteName) : null;
    }

    /// <summary>Sizes the widget to the sprite's pixel size in the atlas, when the atlas holds it.</summary>
    public override void MakePixelPerfect()
    {
        var sprite = GetAtlasSprite();
        if (sprite != null)
        {
            SetDimensions(sprite.width, sprite.height);
        }
    }
}
