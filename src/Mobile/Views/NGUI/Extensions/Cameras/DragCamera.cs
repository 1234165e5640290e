/*
 * Pans a camera in the x-y plane by screen-space drag deltas, and can glide it to a local position
 * over MoveDuration, raising an event at each stage. Drag converts the delta to world units and
 * cancels any running glide. Press forwards presses to a DraggableCamera, and on release
 * constrains the camera to its bounds. MoveCameraWithTweener starts the Moving coroutine and keeps
 * its handle in _moving, so a later drag or move can stop it.
 */
using System;
using System.Collections;
using Assets.Core.Views.Base.Common;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Cameras
{
    /// <summary>
    /// Moves its draggable camera (or itself, without one) by the drags on this object, in the
    /// camera's world units, and moves it to a local position with a short tween on request.
    /// </summary>
    public class DragCamera : UIDragCamera, IDraggableCamera
    {
        public float MoveDuration = 0.5f;

        public event Action OnCameraDrag;
        public event Action OnCameraRotate;
        public event Action OnCameraMoveFinished;
        public event Action OnCameraDragFinished;
        public event Action OnCameraPressed;
        public event Action OnEnabled;

        /// <summary>
        /// Set only while Moving runs; the coroutine clears it when the glide ends.
        /// </summary>
        private Coroutine _moving;

        public Camera Camera
        {
            get { return GetTransform().GetComponent<Camera>(); }
        }

        protected void OnEnable()
        {
            Raise(OnEnabled);
        }

        public Transform GetTransform()
        {
            return draggableCamera != null ? draggableCamera.transform : transform;
        }

        public Camera GetCamera()
        {
            return Camera;
        }

        public void Drag(Vector2 delta)
        {
            StopMoveCamera();
            var cameraTransform = GetTransform();
            var camera = Camera;
            Vector3 offset = delta;
            if (camera != null)
            {
                // The difference of two converted points gives the pixel delta in world units with
                // the camera position cancelled out. For example, an orthographic size of 5 on a
                // 1000-pixel-high screen is 0.01 units per pixel, so a 100-pixel drag moves 1
                // unit.
                offset = camera.ScreenToWorldPoint(delta) - camera.ScreenToWorldPoint(Vector3.zero);
            }
            offset.z = 0;
            // Subtracting the offset makes the content follow the finger: a drag to the right
            // moves the camera left.
            cameraTransform.position -= offset;
            Raise(OnCameraDrag);
        }

        public void Press(bool isPressed)
        {
            var draggable = draggableCamera as DraggableCamera;
            if (draggable != null)
            {
                draggable.Press(isPressed);
            }

            if (isPressed)
            {
                Raise(OnCameraPressed);
                return;
            }

            if (draggableCamera != null)
            {
                draggableCamera.ConstrainToBounds(false);
            }
            Raise(OnCameraDragFinished);
        }

        /// <summary>
        /// Moves the camera to position, local to its parent, over MoveDuration; the zoom stays
        /// as it is.
        /// </summary>
        public void MoveCameraWithTweener(Vector3 position, Action callback, bool tweenZoom = false, float targetZoom = 1f)
        {
            // Stopping a glide that is still running means its callback is never called.
            StopMoveCamera();
            _moving = StartCoroutine(Moving(GetTransform().localPosition, position, callback));
        }

        public void StopMoveCamera()
        {
            if (_moving != null)
            {
                StopCoroutine(_moving);
                _moving = null;
            }
        }

        private IEnumerator Moving(Vector3 from, Vector3 to, Action callback)
        {
            var cameraTransform = GetTransform();
            var elapsed = 0f;
            while (elapsed < MoveDuration)
            {
                elapsed += Time.deltaTime;
                // With MoveDuration 0.5 and 0.1 s frames, the camera sits 20%, then 40% of the
                // way, and so on; Lerp clamps a last fraction above 1.
                cameraTransform.localPosition = Vector3.Lerp(from, to, MoveDuration > 0 ? elapsed / MoveDuration : 1f);
                Raise(OnCameraDrag);
                yield return null;
            }

            // Snaps exactly onto the target, which also covers a MoveDuration of zero or less,
            // when the loop never runs.
            cameraTransform.localPosition = to;
            _moving = null;
            Raise(OnCameraMoveFinished);
            if (callback != null)
            {
                callback();
            }
        }

        private static void Raise(Action action)
        {
            if (action != null)
            {
                action();
            }
        }
    }
}
