// Stand-in for NGUI's SpringPosition: springs its object towards a position, keeping the axes it
// may move along as set.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
    public enum Direction
    {
        Both,
        Vertical
    }

    public Direction DirectionConstraint;
}
