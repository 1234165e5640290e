// Stand-in for NGUI's UIButton: keeps its normal sprite and the object its state colours apply to.
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public string normalSprite;
    public GameObject tweenTarget;
}
