/*
 * Lets the inspector supply the container widget, the anchor update mode and whether horizontal
 * anchors apply. Container falls back to the base value when Target is unset.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Collections
{
    public class NguiItemsSourceExtendedBinding : NguiItemsSourceBinding
    {
        public UIWidget Target;

        public UIRect.AnchorUpdate UpdateType = UIRect.AnchorUpdate.OnStart;

        protected override UIWidget Container
        {
            get { return Target ?? base.Container; }
        }

        protected override UIRect.AnchorUpdate GetAnchorUpdateType()
        {
            return UpdateType;
        }

        protected override bool CanApplyHorizontalAnchors()
        {
            return HorizontalAnchors;
        }
    }
}
