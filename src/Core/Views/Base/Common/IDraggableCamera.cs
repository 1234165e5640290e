/*
 * Camera that can be dragged by a Vector2 delta and pressed. It raises drag, rotate, press,
 * drag-finished and move-finished events, and exposes its Transform and Camera.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    public interface IDraggableCamera
    {
        event Action OnCameraDrag;
        event Action OnCameraRotate;
        event Action OnCameraMoveFinished;
        event Action OnCameraDragFinished;
        event Action OnCameraPressed;

        Transform GetTransform();
        Camera GetCamera();

        void Drag(Vector2 delta);
        void Press(bool isPressed);

        /// <summary>
        /// Moves the camera to a position with a tweener and takes a callback. tweenZoom defaults
        /// to false and targetZoom to 1f, so a call that passes only position and callback leaves
        /// zoom tweening off.
        /// </summary>
        void MoveCameraWithTweener(Vector3 position, Action callback, bool tweenZoom = false, float targetZoom = 1f);
        /// <summary>
        /// Stops a camera move started through MoveCameraWithTweener.
        /// </summary>
        void StopMoveCamera();
    }
}
