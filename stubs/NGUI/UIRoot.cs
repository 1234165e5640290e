// Stand-in for NGUI's UIRoot: the top of an NGUI hierarchy with its design size; the live roots
// are listed.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualWidth = 1280;
    public int manualHeight = 720;

    /// <summary>How many of the root's units one screen pixel is at the given screen height.</summary>
    public float GetPixelSizeAdjustment(int height)
    {
        return height > 0 ? (float) manualHeight / height : 1f;
    }

    protected void OnEnable()
    {
        list.Add(this);
    }

    protected void OnDisable()
    {
        list.Remove(this);
    }
}
