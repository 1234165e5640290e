/*
 * Shows the flag items popup above a target widget, and requires a non-empty flag dictionary.
 * Preparation sizes the container as the other item popups do, centres it at world x 0 and puts
 * the arrow at the offset. A press closes the popup through its context.
 */
using Assets.Core.Model.Common.Collections;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Popups
{
    public class NGUIFlagItemsPopup : FlagItemsPopup<NGUIFlagItemsPopup.NGUIFlagItemsSpecification>
    {
        public UIWidget Container;
        public UIWidget Arrow;
        public int MinWidth = 400;

        public override bool IsAvailable
        {
            get
            {
                // Besides the widgets, a null or empty FlagsByCategory also makes the popup
                // unavailable.
                return Specification != null && Specification.Widget != null && !Specification.FlagsByCategory.IsNullOrEmpty() &&
                Container != null && Arrow != null;
            }
        }


        public class NGUIFlagItemsSpecification : IItemSpecification, IFlagsSpecification
        {
            public UIWidget Widget;
            public int Offset;
            public Vector2 CameraOffset; 

            public float LifeTime { get; set; }
            public System.Collections.Generic.Dictionary<int, int> FlagsByCategory { get; set; }
        }
        
        protected override void Preparation()
        {
            Vector2 pivotOffset = NGUIMath.GetPivotOffset(Specification.Widget.pivot);
            // Twice the absolute offset plus the widget width, with MinWidth as the floor.
            Container.width = Mathf.Max(System.Math.Abs(Specification.Offset) * 2 + Specification.Widget.width, MinWidth);
            // Adds the part of the widget's height above its pivot: the full height for a bottom
            // pivot (y 0), half for a centred one. World x and z become 0.
            Container.transform.position = new Vector3(0, Specification.Widget.transform.position.y + Specification.CameraOffset.y + Specification.Widget.height * (1f - pivotOffset.y));
            if (Arrow != null)
            {
                Arrow.transform.localPosition = new Vector3(Specification.Offset, 0, 0);
            }
        }

        public void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                Context.ClosePopup();
            }
        }
    }
}
