// Stand-in for NGUI's UISpriteData: one sprite of an atlas, its name and size in pixels.
public class UISpriteData
{
    public string name;
    public int width;
    public int height;
}
