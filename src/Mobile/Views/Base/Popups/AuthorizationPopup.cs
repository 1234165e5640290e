/*
 * Popup view over AuthorizationContext; it only reports PopupType.AuthorizationPopup and inherits
 * the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AuthorizationPopup : Popup<AuthorizationContext>
    {
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AuthorizationPopup; } }
    }
}
