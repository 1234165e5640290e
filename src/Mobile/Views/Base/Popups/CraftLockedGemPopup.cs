/*
 * Binds the locked-gem crafting popup view to CraftLockedGemPopupContext and reports
 * PopupType.CraftLockedGemPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class CraftLockedGemPopup : Popup<CraftLockedGemPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.CraftLockedGemPopup; }
        }
    }
}
