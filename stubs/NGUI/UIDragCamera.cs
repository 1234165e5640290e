// Stand-in for NGUI's UIDragCamera: hands the drags on its object to a draggable camera.
using UnityEngine;

public class UIDragCamera : MonoBehaviour
{
    public UIDraggableCamera draggableCamera;
}
