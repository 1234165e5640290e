// Stand-in for NGUI's UIDragObject: moves its target when its object is dragged.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
    public Transform target;
}
