using System;

namespace Assets.Mobile.Views.NGUI.Extensions.Cameras
{
    /// <summary>
    /// A draggable camera that reports the presses made on it.
    /// </summary>
    public class DraggableCamera : UIDraggableCamera
    {
        public event Action<bool> OnPress;

        public void Press(bool isPressed)
        {
            if (OnPress != null)
            {
                OnPress(isPressed);
            }
        }
    }
}
