/*
 * Extends the press handler so that presses and drags on this object also drive an
 * IDraggableCamera. OnPress always runs the base handling first, then passes the press to
 * DragCamera unless dragging is disabled. OnDrag does the same with the delta and then raises
 * Draged.
 */
using System;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
    /// <summary>
    /// A press handler whose drags move DragCamera: presses and drags on the object are handed to
    /// the camera and reported through Draged.
    /// </summary>
    public class DragHandler : PressHandler, IDragHandler
    {
        public bool DragDisabled;

        public UIDragScrollView DragScrollView;

        public IDraggableCamera DragCamera { get; set; }

        public event Action<Vector2> Draged;

        public bool DragEnabled
        {
            get { return !DragDisabled; }
            set { DragDisabled = !value; }
        }

        protected override void OnPress(bool isDown)
        {
            base.OnPress(isDown);
            // With no DragCamera assigned, presses reach only the base handler.
            if (!DragDisabled && DragCamera != null)
            {
                DragCamera.Press(isDown);
            }
        }

        protected override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);
            // Disabling drag also silences Draged, not just the camera.
            if (DragDisabled)
            {
                return;
            }

            if (DragCamera != null)
            {
                DragCamera.Drag(delta);
            }
            if (Draged != null)
            {
                Draged(delta);
            }
        }
    }
}
