/*
 * Popup view bound to ReplacementAlertPopupContext that reports PopupType.ReplacementAlertPopup as
 * its key and overrides IsModal to return true.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class ReplacementAlertPopup : Popup<ReplacementAlertPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ReplacementAlertPopup;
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
