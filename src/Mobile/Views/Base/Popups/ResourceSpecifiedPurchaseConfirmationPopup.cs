/*
 * Popup view bound to ResourceSpecifiedPurchaseConfirmationContext that reports
 * PopupType.ResourceSpecifiedPurchaseConfirmationPopup as its key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
	using Assets.Core.ViewModel;
	using Assets.Core.Views.Base.Common;
	using Assets.Mobile.ViewModel.Base.Popups;

	internal class ResourceSpecifiedPurchaseConfirmationPopup : Popup<ResourceSpecifiedPurchaseConfirmationContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ResourceSpecifiedPurchaseConfirmationPopup;
            }
        }
    }
}
