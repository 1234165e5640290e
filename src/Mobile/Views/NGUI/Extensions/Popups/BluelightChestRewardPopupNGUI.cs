/*
 * Positions a chest reward popup next to a target widget. Preparation moves the container below
 * the widget and slides the arrow horizontally to the widget's centre; both keep their other
 * coordinates.
 */
using Assets.Core.Model.Common.Collections;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;

namespace Assets.Mobile.Views.NGUI.Extensions.Popups
{
    public class BluelightChestRewardPopupNGUI : BluelightChestRewardPopup<BluelightChestRewardPopupNGUI.NGUIItemSpecification>
    {
        public UIWidget Container;
        public UIWidget Arrow;

        public override bool IsAvailable
        {
            // Unlike the other chest popups, this one also requires Arrow.
            get { return Specification != null && Specification.Widget != null && Container != null && Arrow != null; }
        }

        public class NGUIItemSpecification : IItemSpecification, IBluelightSpecification
        {
            public UIWidget Widget;

            public float LifeTime { get; set; }
            public int BlackMarketItemId { get; set; }
        }

        protected override void Preparation()
        {
            // Corners run bottom-left, top-left, top-right, bottom-right, so indices 0 and 3 are
            // the bottom edge.
            var worldCorners = Specification.Widget.worldCorners;

            var containerOldPosition = Container.transform.position;
            
            var widgetCenterX = (worldCorners[0].x + worldCorners[3].x) / 2.0f;
            // The container goes a quarter of the widget's height below its bottom edge: bottom at
            // 0 and top at 100 give -25.
            var newContainerPositionY = worldCorners[0].y - ((worldCorners[1].y - worldCorners[0].y) / 4.0f);
            
            var newContainerPosition = new Vector3(containerOldPosition.x, newContainerPositionY, containerOldPosition.z);

            var arrowOldPosition = Arrow.transform.position;
            
            // The arrow keeps its y and z and moves only to the widget's centre x.
            var newArrowPositiont = new Vector3(widgetCenterX, arrowOldPosition.y, arrowOldPosition.z);

            Arrow.transform.position = newArrowPositiont;

            Container.transform.position = newContainerPosition;
        }
    }
}
