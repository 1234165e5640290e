/*
 * Popup that asks the user to sign in to Google Play. It sets a localized prompt when enabled, and
 * on click it closes itself and starts login through its own GooglePlayGamesContext.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class GooglePlayContext : Core.ViewModel.Common.Contextes.PopupContext
    {
        public StringProperty Message = new StringProperty();

        private readonly GooglePlayGamesContext _googlePlay = new GooglePlayGamesContext();

        protected override void OnEnabled()
        {
            Message.SetLocalizedValue("common-googlePlus-loginToGooglePlus");
        }

        public void OnClickCallback()
        {
            ClosePopup();
            _googlePlay.OnLogin();
        }
    }
}
