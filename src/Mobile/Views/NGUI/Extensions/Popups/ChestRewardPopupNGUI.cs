/*
 * Shows a chest reward popup above a target widget. Preparation sizes the container to the widget
 * plus a symmetric offset and centres it horizontally. It places the container half the widget's
 * height above the widget, and the arrow sits at the offset inside it. A press closes the popup.
 */
using Assets.Core.Model.Common.Collections;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;
using System;

namespace Assets.Mobile.Views.NGUI.Extensions.Popups
{
    public class ChestRewardPopupNGUI : ChestRewardPopup<ChestRewardPopupNGUI.NGUIItemSpecification>
    {
        public UIWidget Container;
        public UIWidget Arrow;
        public int MinWidth = 400;

        public override bool IsAvailable
        {
            // Arrow is optional here, and Preparation checks it separately.
            get { return Specification != null && Specification.Widget != null && Container != null; }
        }


        public class NGUIItemSpecification : IItemSpecification, IChestSpecification
        {
            public UIWidget Widget;
            public int Offset;
            public Vector3 CameraOffset;

            public float LifeTime { get; set; }
            public int ChestIndex { get; set; }
        }

        protected override void Preparation()
        {
            // Width is twice the absolute offset plus the widget width, and never less than
            // MinWidth: offset -50 and width 200 give 300, which is raised to 400.
            var width = Math.Abs(Specification.Offset) * 2 + Specification.Widget.width;
            if (width<MinWidth)
            {
                width = MinWidth;
            }
            Container.width = width;

            // Half the widget's height in world units, taken from its top-left and bottom-left
            // corners.
            float targetHalfHeight = Math.Abs(Specification.Widget.worldCorners[1].y - Specification.Widget.worldCorners[0].y) / 2.0f;
            var position = Specification.Widget.transform.position + Specification.CameraOffset;
           
            // The container is centred horizontally in world space whatever the target's x.
            position.x = 0.0f;
            position.y = position.y + targetHalfHeight;
            Container.transform.position = position;
            if (Arrow!=null)
            {
                // The arrow is placed Offset units from the container's centre, in the container's
                // local space.
                Arrow.transform.localPosition = new Vector3(Specification.Offset, 0.0f, 0.0f);
            }
        }

        public void OnPress(bool isPressed)
        {
            // Closes as soon as a press starts, not on release.
            if (isPressed)
            {
                Context.OnClose();
            }
        }
    }
}
