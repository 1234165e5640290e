/*
 * Binds the gift-reward popup view to GiftRewardPopupContext and reports PopupType.GiftRewardPopup
 * as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class GiftRewardPopup : Popup<GiftRewardPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GiftRewardPopup; }
        }
    }
}
