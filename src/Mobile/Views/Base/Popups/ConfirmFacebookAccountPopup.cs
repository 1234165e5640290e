/*
 * Binds the account-confirmation popup view to ConfirmAccountPopupContext and reports
 * PopupType.ConfirmFacebookAccountPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ConfirmFacebookAccountPopup : Popup<ConfirmAccountPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ConfirmFacebookAccountPopup; }
        }
    }
}
