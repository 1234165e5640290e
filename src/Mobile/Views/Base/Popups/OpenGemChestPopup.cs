/*
 * Popup view bound to OpenGemChestPopupContext that reports PopupType.OpenGemChestPopup as its
 * key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class OpenGemChestPopup : Popup<OpenGemChestPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.OpenGemChestPopup;
            }
        }
    }
}
