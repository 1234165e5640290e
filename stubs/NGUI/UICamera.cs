// Stand-in for NGUI's UICamera: the event camera of an NGUI layer. There is no input here, so no
// touch is ever being handled (currentTouch and currentCamera stay null); the live cameras are
// listed.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>A touch or the mouse: what it is over and what it pressed.</summary>
    public class MouseOrTouch
    {
        public GameObject current;
        public GameObject pressed;
    }

    public static BetterList<UICamera> list = new BetterList<UICamera>();

    /// <summary>The touch whose event is being handled.</summary>
    public static MouseOrTouch currentTouch;

    /// <summary>The camera that saw the event being handled.</summary>
    public static Camera currentCamera;

    /// <summary>The layers whose objects receive this camera's events.</summary>
    public LayerMask eventReceiverMask;

    public Camera cachedCamera => GetComponent<Camera>();

    protected void OnEnable()
    {
        list.Add(this);
    }

    protected void OnDisable()
    {
        list.Remove(this);
    }
}
