/*
 * Binds the inventory key-buying popup view to InventoryKeyBuyingPopupContext and reports
 * PopupType.InventoryKeyBuyingPopup as its type.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    class InventoryKeyBuyingPopup : Popup<InventoryKeyBuyingPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.InventoryKeyBuyingPopup; }
        }
    }
}
