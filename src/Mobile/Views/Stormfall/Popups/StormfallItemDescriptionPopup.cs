using Assets.Core.ViewModel;
using Assets.Mobile.Views.NGUI.Extensions.Popups;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.Popups
{
    /// <summary>
    /// Must have Arrow and LabelContainer to work properly
    /// Arrow - GameObject with UITexture for example that indicates under what widget(item) description popup is
    /// LabelContainer - Label that at the same time is container for Name and Short Description
    /// </summary>
    public class StormfallItemDescriptionPopup : NGUIItemDescriptionPopup
    {
        public UIWidget Arrow;
        public UIWidget LabelContainer;

        public override bool IsAvailable
        {
            get { return base.IsAvailable && Arrow != null && LabelContainer != null; }
        }

        /// <summary>
        /// Arrow and LabelContainer must be set; IsAvailable reports false when either is missing.
        /// </summary>
        protected override void Preparation()
        {
            base.Preparation();

            //Move Arrow To TargetPosition
            Arrow.transform.localPosition = TargetWorldPosition;

            var pivot = GetRelativePivotToTarget(TargetWorldPosition);
            Container.pivot = pivot;
            LabelContainer.pivot = pivot;

            LabelContainer.transform.localPosition = new Vector3(0, Label.transform.position.y);
        }

        /// <summary>
        /// Splits the widget width into thirds and picks the pivot by the third the target falls
        /// in; width 300 with a left pivot and target x 150 gives 150/100 = 1.5, so Bottom.
        /// </summary>
        private UIWidget.Pivot GetRelativePivotToTarget(Vector4 targetPosition)
        {
            var widget = GetComponent<UIWidget>();
            var pivotOffset = NGUIMath.GetPivotOffset(widget.pivot);

            var partSize = widget.width / 3;
            var bottomLeft = widget.width * pivotOffset.x + targetPosition.x;
            var thirds = bottomLeft/partSize;

            if (thirds <= 1f)
            {
                return UIWidget.Pivot.BottomLeft;
            }
            if (thirds > 1f && thirds <= 2f)
            {
                return UIWidget.Pivot.Bottom;
            }
            return UIWidget.Pivot.BottomRight;
        }
    }
}
