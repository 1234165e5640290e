// Stand-in of the Unity engine: the immediate-mode GUI. Nothing is drawn: windows keep their rect.
namespace UnityEngine;

public class GUIStyleState
{
    public Color textColor { get; set; }
}

public class GUIStyle
{
    public GUIStyle() { }
    public GUIStyle(GUIStyle other) { alignment = other.alignment; normal.textColor = other.normal.textColor; }

    public GUIStyleState normal { get; } = new GUIStyleState();
    public TextAnchor alignment { get; set; }
}

public class GUISkin : Object
{
    public GUIStyle label { get; } = new GUIStyle();
}

public static class GUI
{
    public delegate void WindowFunction(int id);

    public static GUISkin skin { get; } = new GUISkin();
    public static Color color { get; set; } = Color.white;

    public static void Label(Rect position, string text, GUIStyle style) { }
    /// <summary>
    /// Never calls func, unlike Unity, which calls it to draw the window's contents.
    /// </summary>
    public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;
    public static void DragWindow(Rect position) { }
}
