/*
 * Binds the error popup view to ErrorPopupContext under PopupType.ErrorPopup and overrides IsModal
 * so that it always reports true.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ErrorPopup : Popup<ErrorPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ErrorPopup; }
        }

        public override bool IsModal
        {
            get { return true; }
        }
    }
}
