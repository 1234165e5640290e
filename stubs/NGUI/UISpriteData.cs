// Stand-in for NGUI's UISpriteData: one sprite's place and size in an atlas, in pixels.
public class UISpriteData
{
    public string name;
    public int x;
    public int y;
    public int width;
    public int height;
}
