/*
 * Popup view bound to MiniBankBuyResPackContext that reports PopupType.ResourcePackBuyingPopup as
 * its key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class ResourcePackBuyingPopup : Popup<MiniBankBuyResPackContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ResourcePackBuyingPopup;
            }
        }
    }
}
