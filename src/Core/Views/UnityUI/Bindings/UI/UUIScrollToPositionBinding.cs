/*
 * Tweens a drag camera so that it centres on the child item whose index comes from a bound number.
 * ApplyNewValue only records the index and marks a pending scroll. The scroll itself runs in
 * SetLayoutVertical, which Unity's layout system calls as this component's layout controller, so
 * child positions are already laid out when they are read.
 */
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Bindings.Geometry;
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;
using Assets.Core.Views.UnityUI.Common.Cameras;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class UUIScrollToPositionBinding : NumericBinding, UnityEngine.UI.ILayoutController
    {
        public UUIDragCamera DragCamera;
        public UUITweenPosition Tween;

        private int _index;
        private bool _isDirty;

        public void SetLayoutHorizontal()
        {
        }

        public void SetLayoutVertical()
        {
            // An out-of-range index leaves the dirty flag set, so a later layout pass scrolls once
            // the child exists.
            if (_index < 0
                || _index >= transform.childCount
                || Tween == null
                || transform.childCount == 0
                || !_isDirty)
            {
                return;
            }
            // Any running tween and any drag motion are stopped first, so the new tween starts
            // from where the camera is now.
            Tween.Stop();
            DragCamera.StopMoving(true);

            var item = transform.GetChild(_index).GetComponent<RectTransform>();

            if (item != null)
            {
                Tween.Play(DragCamera.transform.localPosition,
                    CalculateCameraLocalPosition(item.transform.localPosition.y));
            }
            _isDirty = false;
        }

        protected override void ApplyNewValue(double newValue)
        {
            // The cast truncates, so 2.7 selects child 2.
            _index = (int) newValue;
            _isDirty = true;
        }

        private Vector3 CalculateCameraLocalPosition(float itemPosition)
        {
            Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;
            // The item's y in this panel's space is taken to world space, then into the camera
            // parent's local space, so both share a frame.
            Vector3 cameraPositionInWorld = localToWorldMatrix.MultiplyPoint3x4(new Vector3(0, itemPosition, 0));
 
            Transform cameraTransform = DragCamera.transform;
            if (DragCamera == null)
            {
                return Vector3.zero;
            }
            Vector3 cameraPositionInContentPanel =
                cameraTransform.parent.worldToLocalMatrix.MultiplyPoint3x4(cameraPositionInWorld);
 
            // The visible height in content units is the camera's pixel height divided by
            // ScaleFactor. Half of it, scaled by ScaleProvider's y scale, is subtracted from the
            // item's y. The camera keeps its own x and z.
            float borderHeight = DragCamera.Camera.pixelRect.height / DragCamera.ScaleFactor;
 
            float pos = cameraPositionInContentPanel.y - borderHeight / 2 * DragCamera.ScaleProvider.localScale.y;
            return new Vector3(cameraTransform.localPosition.x, pos, cameraTransform.localPosition.z);
        }
    }
}
