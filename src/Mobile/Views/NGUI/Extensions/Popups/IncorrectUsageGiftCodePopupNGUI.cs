/*
 * Shows a tooltip with an arrow that points at a widget. The tooltip says when the next gift code
 * try is allowed. TryOpen stores the target, lifetime and offset in static fields and then opens
 * the popup through AppViewModel. The instance reads those fields in Start, where Preparation lays
 * it out, and in Update, where the lifetime counts down. Layout works by moving points between
 * pivots and then pushing the arrow and container inward so they fit within a width limit.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Popups
{
    public class IncorrectUsageGiftCodePopupNGUI : Popup<IncorrectUsageGiftCodePopupContext>
    {
        public UIWidget Container;
        public UIWidget Arrow;

        public float PercentFromAppWidth;
        public int BorderPadding;
        public int MinWidth = 400;
        public int OffsetYDivider = 1;

        /// <summary>
        /// These static fields hand TryOpen's arguments to the popup instance and are overwritten
        /// by each TryOpen call.
        /// </summary>
        private static float _lifeTime;
        private static UIWidget _widget;
        private static Vector3 _cameraOffset;
        /// <summary>
        /// Cached on first use and never cleared, so an instance keeps its first target position.
        /// </summary>
        private Vector4? _worldPos;

        public override PopupType Type
        {
            get { return PopupType.IncorrectUsageGiftCodePopup; }
        }

        private Vector4 TargetWorldPosition
        {
            // Multiplies the target's world position plus the camera offset by the target parent's
            // worldToLocalMatrix and caches the result.
            get { return _worldPos ?? (_worldPos = _widget.transform.parent.worldToLocalMatrix * (_widget.transform.position + _cameraOffset)).Value; }
        }

        public static void TryOpen(float lifeTime, UIWidget widget, DateTime timeWhenNextTryAvailable, Vector2 cameraOffset)
        {
            _lifeTime = lifeTime;
            _widget = widget;
            _cameraOffset = cameraOffset;
            AppViewModel.Popups.Open(PopupType.IncorrectUsageGiftCodePopup, new IncorrectUsageGiftCodePopupContext.State
            {
                Deadline = timeWhenNextTryAvailable,
            });
        }

        public static void TryClose()
        {
            AppViewModel.Popups.Close(PopupType.IncorrectUsageGiftCodePopup);
        }

        public void Start()
        {
            Preparation();
            // Redoes the layout whenever the target widget changes size.
            _widget.OnSizeChanged += Preparation;
        }

        public void Update()
        {
            // Counts down the shared lifetime and closes the popup once it reaches zero or less.
            _lifeTime -= Time.deltaTime;
            if (_lifeTime <= 0)
                Context.ClosePopup();
        }

        private void Preparation()
        {
            if (Arrow == null || Container == null)
                return;

            var width = GetComponent<UIWidget>().width;

            // With a popup width of 1000 and a percent of 0.8, maxWidth is 800; the percent is
            // clamped to 0..1.
            var maxWidth = width * Mathf.Clamp01(PercentFromAppWidth);

            if (Container.width > maxWidth)
                Container.width = (int)maxWidth;

            var pivotPosition = new Vector2(TargetWorldPosition.x, TargetWorldPosition.y);
            var newArrowPivotOffset = new Vector2(0.5f, 1);

            // Moves the target point from the target's pivot to its top-centre (0.5, 1), and then
            // up by half the arrow height to where the arrow's centre should be.
            pivotPosition = CalculateNewPivotPosition(pivotPosition, _widget, newArrowPivotOffset);
            pivotPosition.y += Arrow.localSize.y / 2;

            var tempPivotOffset = new Vector2(0.5f, 0.5f);
            // Turns the arrow's centre into a position for the arrow's own pivot.
            var tempPivotPosition = CalculateOriginalPivotPosition(pivotPosition, tempPivotOffset, Arrow);

            var minHoriZontalPivotOffset = new Vector2(0.0f, 0.5f);
            var maxHoriZontalPivotOffset = new Vector2(1.0f, 0.5f);

            var minLeftHorizontalPivotPosition = CalculateNewPivotPosition(tempPivotPosition, Arrow, minHoriZontalPivotOffset);
            var maxRightHorizontalPivotPosition = CalculateNewPivotPosition(tempPivotPosition, Arrow, maxHoriZontalPivotOffset);

            // Shifts the arrow inward if its left edge passes -maxWidth/2: with maxWidth 800, a
            // left edge at -420 moves it right by 20.
            if (minLeftHorizontalPivotPosition.x < -maxWidth / 2)
                tempPivotPosition.x -= minLeftHorizontalPivotPosition.x + maxWidth / 2;

            if (maxRightHorizontalPivotPosition.x > maxWidth / 2)
                tempPivotPosition.x -= maxRightHorizontalPivotPosition.x - maxWidth / 2;

            // A second half arrow height reaches the arrow's top, where the container's
            // bottom-centre (0.5, 0) is placed.
            pivotPosition.y += Arrow.localSize.y / 2;
            var newWidgetPivotOffset = new Vector2(0.5f, 0);

            var containerTempPivotPosition = CalculateOriginalPivotPosition(pivotPosition, newWidgetPivotOffset, Container);

            var containerMinLeftHorizontalPivotPosition = CalculateNewPivotPosition(containerTempPivotPosition, Container, minHoriZontalPivotOffset);
            var containerMaxRightHorizontalPivotPosition = CalculateNewPivotPosition(containerTempPivotPosition, Container, maxHoriZontalPivotOffset);

            // The container is pushed back within ±maxWidth/2 the same way as the arrow.
            if (containerMinLeftHorizontalPivotPosition.x < -maxWidth / 2)
                containerTempPivotPosition.x -= containerMinLeftHorizontalPivotPosition.x + maxWidth / 2;

            if (containerMaxRightHorizontalPivotPosition.x > maxWidth / 2)
                containerTempPivotPosition.x -= containerMaxRightHorizontalPivotPosition.x - maxWidth / 2;

            Arrow.transform.localPosition = tempPivotPosition;
            Container.transform.localPosition = containerTempPivotPosition;
        }

        private Vector2 CalculateNewPivotPosition(Vector2 pivotPosition, UIWidget widget, Vector2 newPivotOffset)
        {
            // Converts from the widget's own pivot to newPivotOffset.
            return CalculatePivotPosition(pivotPosition, widget.pivotOffset, newPivotOffset, widget.localSize);
        }

        private Vector2 CalculateOriginalPivotPosition(Vector2 pivotPosition, Vector2 pivotOffset, UIWidget widget)
        {
            // Converts from a given pivot back to the widget's own pivot.
            return CalculatePivotPosition(pivotPosition, pivotOffset, widget.pivotOffset, widget.localSize);
        }

        private Vector2 CalculatePivotPosition(Vector2 currentPivotPosition, Vector2 currentPivotOffset, Vector2 newPivotOffset, Vector2 size)
        {
            // Shifts the point by size times the pivot difference: size (200,100) moved from pivot
            // (0.5,0.5) to (0,0.5) goes 100 left.
            var percent = newPivotOffset - currentPivotOffset;

            var secondPart = new Vector2(size.x * percent.x, size.y * percent.y);
            return currentPivotPosition + secondPart;
        }
        
    }
}
