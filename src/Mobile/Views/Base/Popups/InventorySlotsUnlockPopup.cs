/*
 * Popup view bound to InventorySlotsUnlockPopupContext that reports
 * PopupType.InventorySlotsUnlockPopup as its key and adds no behaviour of its own.
 */
namespace Assets.Mobile.Views.Base.Popups
{
	using Assets.Core.ViewModel;
	using Assets.Core.Views.Base.Common;
	using Assets.Mobile.ViewModel.Base.Popups;

	internal class InventorySlotsUnlockPopup : Popup<InventorySlotsUnlockPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.InventorySlotsUnlockPopup;
            }
        }
    }
}
