/*
 * Popup view bound to InventoryActionConfirmationPopupContext that reports
 * PopupType.InventoryActionConfirmationPopup as its key and adds no other behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
	using Assets.Core.ViewModel;
	using Assets.Core.Views.Base.Common;
	using Assets.Mobile.ViewModel.Base.Popups;

	internal class InventotyActionConfirmationPopup : Popup<InventoryActionConfirmationPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.InventoryActionConfirmationPopup;
            }
        }
    }
}
