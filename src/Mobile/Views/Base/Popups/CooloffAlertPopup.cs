/*
 * Binds the cooloff alert view to CooloffAlertPopupContext under PopupType.CooloffAlertPopup and
 * overrides IsModal so that it always reports true.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class CooloffAlertPopup : Popup<CooloffAlertPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.CooloffAlertPopup; }
        }

        public override bool IsModal
        {
            get { return true; }
        }
    }
}
