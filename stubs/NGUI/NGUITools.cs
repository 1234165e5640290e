// Stand-in for NGUI's NGUITools: the object helpers the game uses.
using UnityEngine;

public static class NGUITools
{
    /// <summary>The screen's size in pixels.</summary>
    public static Vector2 screenSize => new Vector2(Screen.width, Screen.height);

    /// <summary>
    /// Puts a copy of the prefab under the parent at the parent's origin, unrotated and unscaled,
    /// on the parent's layer unless setLayer is false.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab, bool setLayer = true)
    {
        var child = Object.Instantiate(prefab);
        if (parent != null)
        {
            var t = child.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            if (setLayer)
            {
                child.layer = parent.layer;
            }
        }
        return child;
    }

    /// <summary>The component on the object or the nearest of its parents.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : go.GetComponentInParent<T>();
    }

    public static void SetActiveSelf(GameObject go, bool state)
    {
        go.SetActive(state);
    }
}
