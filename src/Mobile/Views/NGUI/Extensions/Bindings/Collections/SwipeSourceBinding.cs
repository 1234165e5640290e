/*
 * Anchors child widgets to SizeKeeper's transform when one is set, otherwise to its own, and with
 * a SizeKeeper it switches AnchorUpdate to OnStart before the base sets the anchors.
 */
using Assets.Mobile.Views.NGUI.Extensions.Initialization;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Collections
{
    public class SwipeSourceBinding : WidgetInitializationHelper
    {
        public UIWidget SizeKeeper;

        protected override Transform AnchorTarget
        {
            get
            {
                return SizeKeeper == null ? transform : SizeKeeper.transform;
            }
        }

        protected override void SetChildAnchors(UIRect rect)
        {
            if (SizeKeeper != null) { AnchorUpdate = UIRect.AnchorUpdate.OnStart; }
            base.SetChildAnchors(rect);
        }
    }
}
