/*
 * Binds the error-intro popup view to ErrorIntroPopupContext and reports PopupType.ErrorIntroPopup
 * as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ErrorIntroPopup : Popup<ErrorIntroPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ErrorIntroPopup; }
        }
    }
}
