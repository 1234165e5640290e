/*
 * Binds the force-login popup view to ForceLoginPopupContenxt and reports
 * PopupType.ForceLoginPopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ForceLoginPopup : Popup<ForceLoginPopupContenxt>
    {
        public override PopupType Type
        {
            get { return PopupType.ForceLoginPopup; }
        }
    }
}
