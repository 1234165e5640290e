/*
 * Popup view that closes on a timer, bound to MiniBankMissingResourcesContext and keyed as
 * PopupType.MissingResourcesSimplePopup.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class MissingResourcesSimplePopup : CloseByTimerPopup<MiniBankMissingResourcesContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.MissingResourcesSimplePopup;
            }
        }
    }
}
