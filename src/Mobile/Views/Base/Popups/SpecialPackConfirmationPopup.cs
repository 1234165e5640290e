/*
 * Popup view bound to SpecialPackConfirmationContext that reports
 * PopupType.SpecialPackConfirmationPopup as its key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class SpecialPackConfirmationPopup : Popup<SpecialPackConfirmationContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.SpecialPackConfirmationPopup;
            }
        }
    }
}
