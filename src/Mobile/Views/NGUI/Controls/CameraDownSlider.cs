/*
 * Scrolls a CameraSlider's camera down to its lowest allowed position. Exec calls
 * MoveProportionally(1), which puts the camera at BottomEdgeY. This happens at the end of the
 * frame on every enable and whenever a form animation ends. When form animations are disabled,
 * Start also does it three frames after starting. It also happens after the watched
 * ContextListBinding reports a list update, but only when the camera is already near the bottom
 * and the chat panel is not shown. The subscription to that list starts in Start, moves to a new
 * list in SetNewSettings, and ends in OnDestroy.
 */
namespace Assets.Mobile.Views.NGUI.Controls
{
    using Assets.Core.Dependencies.Logging;
    using Assets.Core.Dependencies.Utility;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base;
    using Assets.Core.Views.Base.Common.Animations;
    using Assets.Core.Views.Base.Common.Bindings.Collections;
    using Assets.Core.Views.Base.Common.Misc;
    using Assets.Mobile.Views.NGUI.Extensions.Modifiers;
    using UnityEngine;
    using System.Collections;
    using System.Reflection;

    /// <summary>
    /// Moves camera is it is lower than it's highest possible position. 
    /// Checks the position on every binding data set. Doesn't react on scales though.
    /// </summary>
    public class CameraDownSlider : MonoBehaviour, IAnimationFormHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public CameraSlider Slider;

        public ContextListBinding ContextListBinding;

        public ChatHeightModifier ChatHeightModifier;
        
        /// <summary>
        /// How many camera heights above the bottom edge still count as near enough to snap down.
        /// Example: height 10, value 2, bottom 0; a camera at y 15 gives 15 - 20 = -5 &lt; 0 and
        /// snaps, but one at y 25 gives 5 and stays.
        /// </summary>
        [Range(0f, 10f)]
        public float ScreensFromBottomToReset;

        /// <summary>
        /// To be able to modify this behaviour from other scripts.
        /// </summary>
        public void SetNewSettings(ContextListBinding source, UIWidget widget)
        {
            // Retargets the slider bounds, then moves the list subscription from the old binding
            // to the new one.
            Slider.ConstraintWidget = widget;
            Slider.DraggableCamera.rootForBounds = widget.transform;
            if (ContextListBinding)
            {
                ContextListBinding.ListUpdated -= this.OnItemsChange;
            }

            ContextListBinding = source;
            ContextListBinding.ListUpdated += this.OnItemsChange;
        }

        protected IEnumerator Start()
        {
            // Waits three frames before snapping.
            if (!AppView.Instance.Settings.EnableFormAnimation)
            {
                yield return null;
                yield return null;
                yield return null;
                Exec();
            }
            if (ContextListBinding)
            {
                ContextListBinding.ListUpdated += this.OnItemsChange;
            }
        }

        protected void OnDestroy()
        {
            if (ContextListBinding)
            {
                ContextListBinding.ListUpdated -= this.OnItemsChange;
            }
        }

        protected void OnEnable()
        {
            // Each enable queues its own snap for the end of the frame.
            StartCoroutine(SliderCoroutine());
        }

        protected IEnumerator SliderCoroutine()
        {
            yield return new WaitForEndOfFrame();
            Exec();
        }

        private void OnItemsChange(SmartIEnumerable<IContext> changed)
        {
            // Unity cannot start coroutines on an inactive GameObject, so updates arriving while
            // hidden are ignored.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            StartCoroutine(OnChangeCoroutine());
        }

        protected IEnumerator OnChangeCoroutine()
        {
            // Positions are read only after the frame that reported the update has finished.
            yield return new WaitForEndOfFrame();

            var camPos = Slider.CameraPosition.y;
            var bottom = Slider.BottomEdgeY;
            if (!ChatHeightModifier)
            {
                Log.Error("CameraDownSlider: ChatHeightModifier isn't set. Do it!");
            }
            var lowerThanBottom = camPos < bottom;
            var lowEnoughToReset = (camPos - Slider.CameraHeight * ScreensFromBottomToReset) < bottom;
            // A missing modifier is logged above and then treated as unlocked.
            var isLocked = ChatHeightModifier && ChatHeightModifier.IsShown;
            if (lowerThanBottom || lowEnoughToReset)
            {
                if (!isLocked)
                {
                    Exec();
                }
            }
        }

        /// <summary>
        /// The exec method.
        /// </summary>
        [ContextMenu("Execute")]
        public void Exec()
        {
            if (Slider)
            {
                // A proportion of 1 gives y = TopEdgeY - (TopEdgeY - BottomEdgeY) = BottomEdgeY,
                // the lowest position.
                Slider.MoveProportionally(1);
            }
        }

        /// <summary>
        /// No action is needed when the animation starts; the snap happens when it ends.
        /// </summary>
        public void StartAnimation()
        {
        }

        public void EndAnimation()
        {
            Exec();
        }
    }
}
