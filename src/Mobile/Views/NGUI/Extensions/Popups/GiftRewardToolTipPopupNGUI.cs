/*
 * Shows a quest gift reward tooltip below a target widget. Preparation sizes the container to the
 * widget plus a symmetric offset with a minimum width, centres it horizontally and lowers it by
 * half the widget's height. The arrow goes at the offset inside the container. A press closes it.
 */
using System;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Popups
{
    public class GiftRewardToolTipPopupNGUI : GiftRewardToolTipPopup<GiftRewardToolTipPopupNGUI.NGUIItemSpecification>
    {
        public UIWidget Container;
        public UIWidget Arrow;
        public int MinWidth = 400;

        public override bool IsAvailable
        {
            get { return Container != null && Arrow != null && Specification != null && Specification.Widget != null; }
        }


        public class NGUIItemSpecification : IItemSpecification, IGiftRewardSpecification
        {
            public UIWidget Widget;
            public int Offset;
            public Vector3 CameraOffset;

            public float LifeTime { get; set; }
            public UserRef<QuestState> State { get; set; }
        }

        protected override void Preparation()
        {
            // Preparation returns here without moving anything if Container is unset.
            if (Container == null)
            {
                return;
            }
            // Offset 30 with a widget width of 500 gives 560; any result under MinWidth is raised
            // to MinWidth.
            var width = Math.Abs(Specification.Offset) * 2 + Specification.Widget.width;
            if (width < MinWidth)
            {
                width = MinWidth;
            }
            Container.width = width;

            // Half the widget's height in world units.
            float targetHalfHeight = Math.Abs(Specification.Widget.worldCorners[1].y - Specification.Widget.worldCorners[0].y) / 2.0f;
            var position = Specification.Widget.transform.position + Specification.CameraOffset;

            position.x = 0.0f;
            // Subtracting half the height puts the tooltip below the target, which is the mirror
            // of the chest popup.
            position.y = position.y - targetHalfHeight;
            Container.transform.position = position;
            if (Arrow != null)
            {
                // Arrow x equals Offset in the container's local space.
                Arrow.transform.localPosition = new Vector3(Specification.Offset, 0.0f, 0.0f);
            }

        }

        public void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                Context.OnClose();
            }
        }
    }
}
