/*
 * Popup view bound to SelectAvatarPopupContext that reports PopupType.SelectAvatarPopup as its
 * key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
	using Assets.Core.ViewModel;
	using Assets.Core.Views.Base.Common;
	using Assets.Mobile.ViewModel.Base.Popups;

	internal class SelectAvatarPopup : Popup<SelectAvatarPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.SelectAvatarPopup;
            }
        }
    }
}
