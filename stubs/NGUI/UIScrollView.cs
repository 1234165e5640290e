// Stand-in for NGUI's UIScrollView: scrolls its panel's content; nothing is laid out here, so
// there is no position to reset.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public UIPanel panel => GetComponent<UIPanel>();

    public void ResetPosition()
    {
    }
}
