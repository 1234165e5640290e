/*
 * Modal popup over AppRatePopupContext; it reports PopupType.AppRatePopup and inherits everything
 * else from the Popup base.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AppRatePopup : Popup<AppRatePopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AppRatePopup; } }

        public override bool IsModal { get { return true; } }
    }
}
