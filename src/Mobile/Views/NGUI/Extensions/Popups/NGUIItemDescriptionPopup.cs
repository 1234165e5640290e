/*
 * Shows a text description popup near a target widget. Preparation sets the container width from a
 * share of the popup's own widget width and fills the label. It clamps x so the container keeps
 * BorderPadding from the screen sides, and GetPosition then moves it above or below the target
 * according to Align. The target position is cached per item and cleared in ResetItem.
 */
using Assets.Core.Model.Common.Collections;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Bindings;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Popups
{
    /// <summary>
    /// NGUI популап подсказка.Информирует юзера о позиции определённого игрового объекта.
    /// Обратите внимание , времененый жизненый цикл популапа , предусматривается смаим различным объектом и имплиментовать его в уже существующую логику.
    /// </summary>
    [RequireComponent(typeof(UIWidget))]
    public class NGUIItemDescriptionPopup : ItemDescriptionPopup<NGUIItemDescriptionPopup.NGUIItemSpecification>
    {
        public UIWidget Container;
        public UIText Label;
        
        public float PercentFromAppWidth;
        public int BorderPadding;
        public int OffsetYDivider = 1;

        private Vector3? _worldPos;
        /// <summary>
        /// Cached after the first read, so layout uses the target position from when the item was
        /// shown until ResetItem.
        /// </summary>
        protected Vector3 TargetWorldPosition
        {
            get { return _worldPos ?? (_worldPos = Specification.TargetWidget.transform.parent.worldToLocalMatrix * (Specification.TargetWidget.transform.position + Specification.CameraOffset)).Value; }
        }

        /// <summary>
        /// Спецификация окна описывает события,которые подразумевают размер контейнера,его положение и прочию информацию.
        /// </summary>
        public class NGUIItemSpecification : IItemSpecification, IDescriptionSpecification
        {
            public UIWidget TargetWidget;
            public Vector3 CameraOffset;

            public BaseDescriptionPopupBinding.Alignes Align { get; set; }
            public float LifeTime { get; set; }
            public string Text { get; set; }
        }
        
        public override bool IsAvailable
        {
            get { return Specification != null && Specification.TargetWidget != null && Container != null && Label != null; }
        }

        protected override void Preparation()
        {
            var appWidth = GetComponent<UIWidget>().width;
            // With appWidth 1000 and a percent of 0.5, the container becomes 500 wide, and
            // halfWidth is 250.
            float newWidth = appWidth*PercentFromAppWidth;
            Container.width = (int)newWidth;
            Label.text = Specification.Text;

            float halfWidth = newWidth/2f;
            var parentOffset = TargetWorldPosition;
            var x = parentOffset.x;
            var y = parentOffset.y;
            // Both values are ints, so this is integer division; OffsetYDivider must not be zero.
            // A destroyed target gives 0.
            var offset = (!Specification.TargetWidget) ? 0 : Specification.TargetWidget.height/OffsetYDivider;
            
            // The space from the target's x to the nearer side: x 300 in a 1000-wide popup leaves
            // 200.
            var sliceInPixels = (appWidth/2f - System.Math.Abs(x));

            // With halfWidth 250 and padding 10, 260 exceeds 200, so x becomes 500 - 250 - 10 =
            // 240, which keeps the container inside.
            if (halfWidth+ BorderPadding >sliceInPixels)
            {
                if (x>0)
                {
                    x = appWidth/2f - halfWidth - BorderPadding;
                }
                else
                {
                    x = -appWidth/2f + halfWidth + BorderPadding;
                }
            }
            
            Container.transform.localPosition = GetPosition(x, y - offset);
        }

        protected override void ResetItem()
        {
            // Clearing the cache makes the next item compute its own target position.
            _worldPos = null;
            base.ResetItem();
        }

        protected virtual Vector3 GetPosition(float x, float y)
        {
            var targetOffset = NGUIMath.GetPivotOffset(Specification.TargetWidget.pivot);
            var containerOffset = NGUIMath.GetPivotOffset(Container.pivot);

            switch (Specification.Align)
            {
                case BaseDescriptionPopupBinding.Alignes.Top:
                    // Top adds the target's part above its pivot plus the container's: target
                    // height 100 and container height 200, both centre-pivoted, add 150. Other
                    // Align values leave y unchanged.
                    y += Specification.TargetWidget.height * (1f - targetOffset.y) + Container.height * (1f - containerOffset.y);
                    break;
                case BaseDescriptionPopupBinding.Alignes.Bottom:
                    y -= Specification.TargetWidget.height * (1f - targetOffset.y) + Container.height * (1f - containerOffset.y);
                    break;
            }

            return new Vector3(x, y);
        }

        protected void OnPress(bool isPressed)
        {
            // Closes as soon as a press starts on this object.
            if (isPressed)
                Close();
        }
    }
}
