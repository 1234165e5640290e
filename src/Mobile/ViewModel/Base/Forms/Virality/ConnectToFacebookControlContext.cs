/*
 * Backs the Facebook and Viber connect control. Refresh copies availability and connection state
 * into flags and picks the Facebook info text. The click handlers either act for a connected
 * account or start a login.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
    public class ConnectToFacebookControlContext : RefreshableContext
    {
        public readonly BoolProperty FacebookIsAuthenticated = new BoolProperty();
        public readonly BoolProperty ViberIsAvailable = new BoolProperty();
        public readonly BoolProperty ViberIsAuthenticated = new BoolProperty();
        public readonly BoolProperty RedeemFieldVisible = new BoolProperty();

        public readonly StringProperty FacebookInfo = new StringProperty();
        public readonly StringProperty RedeemCode = new StringProperty();

        protected override void Subscribe(Core.Model.Gameplay.UserReadGuard user)
        {
            // Registers Facebook login and logout, Facebook info updates and Viber login with the
            // subscriber, so the flags set in Refresh follow these changes.
            Subscriber.Enable(AppModel.Social.Facebook.OnLogInOut);
            Subscriber.Enable(AppModel.Social.Facebook.OnInfoUpdate);
            Subscriber.Enable(AppViewModel.Viber.LoggedInEvent);
        }

        protected override void Refresh(Core.Model.Gameplay.UserReadGuard user)
        {
            ViberIsAvailable.Set(AppViewModel.Viber.IsAvailable);
            ViberIsAuthenticated.Set(AppViewModel.Viber.IsConnected);
            FacebookIsAuthenticated.Set(AppViewModel.Facebook.IsConnected);
            // Uses the not-authenticated text while Facebook is disconnected, and the regular info
            // text otherwise.
            FacebookInfo.SetLocalizedValue(!AppViewModel.Facebook.IsConnected ? "forms-viralityForm-faceBookInfoNotAuthenticated" : "forms-viralityForm-faceBookInfo");
        }

        public void OnFBCLick()
        {
            // Branches on the flag from the last Refresh: a connected account sends invites,
            // otherwise login and connect starts.
            if (FacebookIsAuthenticated)
                new SendFacebookInvitesCmd().Execute();
            else
                AppViewModel.Facebook.LoginAndConnect();
        }

        public void OnViberClick()
        {
            // Same pattern for Viber: a connected account opens the friends popup, otherwise login
            // starts.
            if (ViberIsAuthenticated)
                AppViewModel.Popups.Open(PopupType.ViberFriendsPopup);
            else
                AppViewModel.Viber.LoginAndConnect();
        }

        public void FacebookLogout()
        {
            AppViewModel.Facebook.Logout();
        }
    }
}
