/*
 * Drives a camera that sits at a local z offset, its zoom, from a pivot Transform; moves and turns
 * are applied to the pivot, not to the camera. SetPosition, Drag, SetZoom and the target of a
 * tweened move pass through Constrain, whose bounds blend between ZoomOutConstain and
 * ZoomInConstain by the current zoom. Because of this, changing the zoom clamps the pivot again.
 * Tweened moves and rotations share one coroutine slot: a new tween, a drag or StopMoveCamera
 * cancels the running one. Only a tween that finishes raises OnCameraMoveFinished and runs its
 * callback.
 */
using System;
using System.Collections;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Camera
{
    /// <summary>
    /// A camera that looks at RotationPoint from its local z distance, the zoom. Dragging moves
    /// the rotation point in the ground plane (x, z), kept inside the constraints for the current
    /// zoom; rotating turns the rotation point.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class UniversalCamera3D : MonoBehaviour, IDraggableCamera, ICameraZoom
    {
        /// <summary>
        /// World bounds of the rotation point: top and bottom bound x, left and right bound z. All
        /// zero means no bounds.
        /// </summary>
        [Serializable]
        public class Constraint
        {
            /// <summary>
            /// Either bound of a pair may be the larger one, because ConstrainAxis sorts them. A
            /// single zero still counts as a bound, so top 0 and bottom 20 allow 0..20.
            /// </summary>
            public float top;
            public float bottom;
            public float left;
            public float right;
        }

        public Transform RotationPoint;
        /// <summary>
        /// Zoom is the camera's local z. With the defaults, -100 is farthest and -10 nearest, and
        /// SetZoom also accepts the limits in the other order.
        /// </summary>
        public float MinZoom = -100f;
        public float MaxZoom = -10f;
        public float DragSpeed = 1f;
        /// <summary>
        /// A MoveDuration of zero or less skips the loop in Moving, so the end state is applied at
        /// once, inside the call that starts the move.
        /// </summary>
        public float MoveDuration = 0.5f;

        /// <summary>
        /// Bounds at the nearest zoom and at the farthest; between them they are interpolated.
        /// </summary>
        public Constraint ZoomInConstain = new Constraint();
        public Constraint ZoomOutConstain = new Constraint();

        public event Action OnCameraDrag;
        public event Action OnCameraRotate;
        public event Action OnCameraZoom;
        public event Action OnCameraMoveFinished;
        public event Action OnCameraDragFinished;
        public event Action OnCameraPressed;

        private UnityEngine.Camera _camera;
        /// <summary>
        /// Holds the running tween, or null when there is none, so that it can be cancelled.
        /// </summary>
        private Coroutine _moving;

        protected void Awake()
        {
            Init();
        }

        /// <summary>
        /// Runs from the entries that touch the camera or the pivot, so they also work before Awake
        /// has run. Without a RotationPoint the parent is used as the pivot, or the camera's own
        /// transform when there is no parent.
        /// </summary>
        public void Init()
        {
            if (_camera == null)
            {
                _camera = GetComponent<UnityEngine.Camera>();
            }
            if (RotationPoint == null)
            {
                RotationPoint = transform.parent != null ? transform.parent : transform;
            }
        }

        public UnityEngine.Camera GetCamera()
        {
            Init();
            return _camera;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        #region Zoom

        public float GetZoom()
        {
            return transform.localPosition.z;
        }

        public float GetMinZoom()
        {
            return MinZoom;
        }

        public float GetMaxZoom()
        {
            return MaxZoom;
        }

        /// <summary>
        /// 0 at MinZoom, 1 at MaxZoom.
        /// </summary>
        public float ZoomValue01()
        {
            // The guard avoids dividing by zero when the two limits are equal. Example: MinZoom
            // -100, MaxZoom -10 and a zoom of -55 give 45 / 90 = 0.5.
            return Math.Abs(MaxZoom - MinZoom) < float.Epsilon ? 0f : Mathf.Clamp01((GetZoom() - MinZoom) / (MaxZoom - MinZoom));
        }

        public void SetZoom(float zoom)
        {
            var position = transform.localPosition;
            // Min and Max are taken so that the clamp holds whichever limit is larger.
            position.z = Mathf.Clamp(zoom, Mathf.Min(MinZoom, MaxZoom), Mathf.Max(MinZoom, MaxZoom));
            transform.localPosition = position;

            // The bounds depend on the zoom, so the rotation point is kept inside them.
            Init();
            RotationPoint.position = Constrain(RotationPoint.position);
            Raise(OnCameraZoom);
        }

        public void SendMessageToRoot(GameObject root, bool includeInactive)
        {
            if (root == null)
            {
                return;
            }

            // GetComponentsInChildren includes root itself, so a listener on root is called as
            // well.
            foreach (var listener in root.GetComponentsInChildren<ICameraZoomListener>(includeInactive))
            {
                listener.OnCameraZoomed(this);
            }
        }

        #endregion

        #region Move

        public void SetPosition(Vector3 position)
        {
            Init();
            RotationPoint.position = Constrain(position);
            Raise(OnCameraDrag);
        }

        public void SetRotation(Vector3 eulerAngles)
        {
            Init();
            RotationPoint.eulerAngles = eulerAngles;
            Raise(OnCameraRotate);
        }

        /// <summary>
        /// Moves the rotation point against the drag, along the camera's right and its forward
        /// flattened onto the ground.
        /// </summary>
        public void Drag(Vector2 delta)
        {
            // A drag cancels any tween so that the two don't fight over the pivot.
            StopMoveCamera();
            Init();
            var forward = RotationPoint.forward;
            forward.y = 0;
            // Flattening keeps a tilted pivot from moving up or down, and normalizing keeps the
            // speed the same at any tilt. When the pivot looks straight down, the flattened
            // forward is zero and only the x part of the drag moves it.
            forward = forward.normalized;
            var offset = (RotationPoint.right * delta.x + forward * delta.y) * DragSpeed;
            // The pivot moves against the drag by DragSpeed world units per unit of delta, and
            // SetPosition then clamps it.
            SetPosition(RotationPoint.position - offset);
        }

        public void Press(bool isPressed)
        {
            // Every release raises OnCameraDragFinished, whether or not a drag happened.
            Raise(isPressed ? OnCameraPressed : OnCameraDragFinished);
        }

        /// <summary>
        /// Moves the rotation point to position over MoveDuration, and with tweenZoom the zoom to
        /// targetZoom (0 farthest, 1 nearest), then calls callback.
        /// </summary>
        public void MoveCameraWithTweener(Vector3 position, Action callback, bool tweenZoom = false, float targetZoom = 1f)
        {
            StopMoveCamera();
            Init();
            // Lerp clamps targetZoom to 0..1. With the default limits, 0.5 gives -55.
            var zoomTo = tweenZoom ? Mathf.Lerp(MinZoom, MaxZoom, targetZoom) : GetZoom();
            // Only the target position is constrained, and the pivot's rotation is kept as it is.
            _moving = StartCoroutine(Moving(RotationPoint.position, Constrain(position), GetZoom(), zoomTo,
                RotationPoint.rotation, RotationPoint.rotation, callback));
        }

        public void RotateCameraWithTweener(Vector3 eulerAngles, Action callback)
        {
            StopMoveCamera();
            Init();
            // Position and zoom stay as they are, and only the rotation is tweened.
            _moving = StartCoroutine(Moving(RotationPoint.position, RotationPoint.position, GetZoom(), GetZoom(),
                RotationPoint.rotation, Quaternion.Euler(eulerAngles), callback));
        }

        public void StopMoveCamera()
        {
            if (_moving != null)
            {
                StopCoroutine(_moving);
                _moving = null;
            }
        }

        private IEnumerator Moving(Vector3 fromPosition, Vector3 toPosition, float fromZoom, float toZoom,
            Quaternion fromRotation, Quaternion toRotation, Action callback)
        {
            var elapsed = 0f;
            while (elapsed < MoveDuration)
            {
                elapsed += Time.deltaTime;
                // On the last pass t reaches 1. The end state is applied once more after the loop
                // so that it is exact.
                var t = MoveDuration > 0 ? Mathf.Clamp01(elapsed / MoveDuration) : 1f;
                ApplyStep(Vector3.Lerp(fromPosition, toPosition, t), Mathf.Lerp(fromZoom, toZoom, t),
                    Quaternion.Lerp(fromRotation, toRotation, t));
                yield return null;
            }

            ApplyStep(toPosition, toZoom, toRotation);
            // The slot is cleared before the event and the callback, so either of them may start a
            // new move.
            _moving = null;
            Raise(OnCameraMoveFinished);
            if (callback != null)
            {
                callback();
            }
        }

        private void ApplyStep(Vector3 position, float zoom, Quaternion rotation)
        {
            var local = transform.localPosition;
            local.z = zoom;
            transform.localPosition = local;
            RotationPoint.rotation = rotation;
            RotationPoint.position = position;
            // Every step raises OnCameraDrag, so listeners follow a tween just as they follow a
            // drag.
            Raise(OnCameraDrag);
        }

        #endregion

        private Vector3 Constrain(Vector3 position)
        {
            // Bounds are blended by the zoom. With top 10 when zoomed out and 4 when zoomed in, a
            // zoom of 0.5 gives an x bound of 7.
            var zoom = ZoomValue01();
            position.x = ConstrainAxis(position.x,
                Mathf.Lerp(ZoomOutConstain.top, ZoomInConstain.top, zoom),
                Mathf.Lerp(ZoomOutConstain.bottom, ZoomInConstain.bottom, zoom));
            position.z = ConstrainAxis(position.z,
                Mathf.Lerp(ZoomOutConstain.left, ZoomInConstain.left, zoom),
                Mathf.Lerp(ZoomOutConstain.right, ZoomInConstain.right, zoom));
            return position;
        }

        private static float ConstrainAxis(float value, float a, float b)
        {
            // Unset bounds leave the axis free.
            if (Math.Abs(a) < float.Epsilon && Math.Abs(b) < float.Epsilon)
            {
                return value;
            }
            // With bounds of 5 and -5, the value is clamped to -5..5, so 8 becomes 5.
            return Mathf.Clamp(value, Mathf.Min(a, b), Mathf.Max(a, b));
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
