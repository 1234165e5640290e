/*
 * Popup over BuyAndUseItemContext, built on CloseByTimerPopup; it only reports
 * PopupType.BuyAndUseItemPopup and inherits the rest.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class BuyAndUseItemPopup : CloseByTimerPopup<BuyAndUseItemContext>
    {
        public override ViewModel.PopupType Type
        {
            get { return ViewModel.PopupType.BuyAndUseItemPopup; }
        }
    }
}
