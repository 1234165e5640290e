// Stand-in for NGUI's UIDraggableCamera: a camera moved by dragging, kept within the bounds of
// rootForBounds' widgets. Nothing drags here and no bounds are measured, so it never moves.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
    public Transform rootForBounds;

    /// <summary>Moves the camera back within the bounds; whether it had to move (never, here).</summary>
    public bool ConstrainToBounds(bool immediate)
    {
        return false;
    }
}
