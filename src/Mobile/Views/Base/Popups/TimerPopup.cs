/*
 * Popup view that closes on a timer, bound to TimerPopupContext, keyed as PopupType.TimerPopup,
 * and made modal by overriding IsModal to return true.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class TimerPopup : CloseByTimerPopup<TimerPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.TimerPopup;
            }
        }

        public override bool IsModal
        {
            get
            {
                return true;
            }
        }
    }
}
