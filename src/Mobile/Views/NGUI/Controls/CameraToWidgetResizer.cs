namespace Assets.Mobile.Views.NGUI.Controls
{
    using System;
    using System.Collections;

    using Assets.Core.Views.Base.Common.Animations;

    using UnityEngine;

    /// <summary>
    /// The camera to widget resizer.
    /// Is attached to a camera, then sets its position once or every specified update method to fit into specified area.
    /// </summary>
    public class CameraToWidgetResizer : MonoBehaviour, IAnimationFormHandler
    {
        /// <summary>
        /// The execute on.
        /// When the camera position and scales are set.
        /// </summary>
        public enum ExecuteOn : int
        {
            /// <summary>
            /// Only one trigger applies. With Custom, only outside calls and EndAnimation run Exec.
            /// </summary>
            OnAwake,
            OnStart,
            OnEnable,
            OnUpdate,
            OnLateUpdate,
            WaitForEndOfFrameOnStart,
            WaitForEndOfFrameOnEnable,

            Custom,
        }

        /// <summary>
        /// The camera.
        /// </summary>
        public Camera Camera;

        /// <summary>
        /// The crop rect.
        /// </summary>
        public UIRect CropRect;

        /// <summary>
        /// The root rect.
        /// </summary>
        public UIRect RootRect;

        /// <summary>
        /// This widget's anchors are refreshed after each fit, and it is hidden during form
        /// animations.
        /// </summary>
        public UIWidget ResetWidgetAfterExecution;

        /// <summary>
        /// The execute.
        /// </summary>
        public ExecuteOn Execute = ExecuteOn.Custom;

        /// <summary>
        /// The compensate scale.
        /// </summary>
        public bool CompensateScale = true;
        
        /// <summary>
        /// Recomputed by every Exec. True when there is no crop rect or no root rect can be found,
        /// in which case nothing changes.
        /// </summary>
        public bool IsInaccessible;

        public event Action OnExecute;

        /// <summary>
        /// The exec method.
        /// </summary>
        [ContextMenu("Execute")]
        public void Exec()
        {
            // A missing RootRect is looked up from the UIPanel on the crop rect's root and kept
            // for later calls.
            IsInaccessible = !CropRect || !(RootRect ?? (RootRect = CropRect.root.GetComponent<UIPanel>()));
            if (IsInaccessible)
            {
                return;
            }
            
            // Any UICamera on this camera is always re-enabled.
            var uiCamera = Camera.GetComponent<UICamera>();
            if (uiCamera)
                uiCamera.enabled = true;

            var bottomY = RootRect.worldCorners[0].y;
            var topY = RootRect.worldCorners[1].y;

            // whole it is
            var rootHeight = topY - bottomY;

            var cropBottomY = CropRect.worldCorners[0].y;
            var cropTopY = CropRect.worldCorners[1].y;

            var cropHeight = cropTopY - cropBottomY;
            var bottomToCropBottomHeight = cropBottomY - bottomY;

            // Fractions of the root height, e.g. root 0 to 100 and crop 20 to 70 give y 0.2 and
            // height 0.5. A zero-height root gives infinite or NaN values.
            var emptyBottomHeight = bottomToCropBottomHeight / rootHeight;
            var cropHeightNormalized = cropHeight / rootHeight;

            Camera.orthographic = true;

            Camera.rect = new Rect(0, emptyBottomHeight, 1, cropHeightNormalized);

            /*
                If the off-display area is mentioned for camera to display,
                extend the camera beyond the screen.
                compensating the scale is a rect property (w/h/y/x).
                */
            if (CompensateScale)
            {
                // When the rect sticks out below 0 or above 1, the overflow is subtracted from the
                // orthographic size, e.g. y -0.1 with height 0.5 gives size 0.4. Only one side is
                // counted, bottom first.
                var rect = Camera.rect;
                var bottomOutBordersExpansion = rect.y < 0;
                var topOutBordersExpansion = rect.y + rect.height > 1;
                var outBordersExpansion = 0f;

                if (bottomOutBordersExpansion)
                {
                    outBordersExpansion = Mathf.Abs(rect.y);
                }
                else if (topOutBordersExpansion)
                {
                    outBordersExpansion = rect.y + rect.height - 1;
                }

                Camera.orthographicSize = cropHeightNormalized - outBordersExpansion;
            }

            if (ResetWidgetAfterExecution)
            {
                ResetWidgetAfterExecution.UpdateAnchors();
            }

            // Listeners run after the rect, size and anchors are all updated.
            if (OnExecute != null)
            {
                OnExecute.Invoke();
            }
        }

        protected virtual void Awake()
        {
            if (Execute == ExecuteOn.OnAwake)
            {
                this.Exec();
            }
        }

        /// <summary>
        /// Start is a coroutine so the end-of-frame option can wait. OnStart runs immediately.
        /// </summary>
        protected virtual IEnumerator Start()
        {
            switch (this.Execute)
            {
                case ExecuteOn.WaitForEndOfFrameOnStart:
                    yield return new WaitForEndOfFrame();
                    Exec();
                    break;

                case ExecuteOn.OnStart:
                    this.Exec();
                    break;
            }
        }

        protected virtual void OnEnable()
        {
            switch (Execute)
            {
                case ExecuteOn.OnEnable:
                    this.Exec();
                    break;

                case ExecuteOn.WaitForEndOfFrameOnEnable:
                    // Started by name, so renaming the method breaks this call.
                    this.StartCoroutine("WaitForEndOfFrameOnEnable");
                    break;
            }
        }
        protected IEnumerator WaitForEndOfFrameOnEnable()
        {
            yield return new WaitForEndOfFrame();
            Exec();
        }

        protected void Update()
        {
            // Refits every frame, which follows moving rects at the cost of recomputing each
            // frame.
            if (this.Execute == ExecuteOn.OnUpdate)
            {
                this.Exec();
            }
        }

        protected void LateUpdate()
        {
            if (this.Execute == ExecuteOn.OnLateUpdate)
            {
                this.Exec();
            }
        }

        public void StartAnimation()
        {
            //hide reset widget. because it is not repositioned after camera is repositioned, so it stained outside of screen
            if (ResetWidgetAfterExecution)
            {
                ResetWidgetAfterExecution.alpha = 0f;
            }
        }

        /// <summary>
        /// Refits first, then shows the widget hidden by StartAnimation. Alpha is always set to 1,
        /// whatever it was before.
        /// </summary>
        public void EndAnimation()
        {
            Exec();

            if (ResetWidgetAfterExecution)
            {
                ResetWidgetAfterExecution.alpha = 1f;
            }
        }
    }
}
