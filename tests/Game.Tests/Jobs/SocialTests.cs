using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Forms.Virality;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base.Forms;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.Military.Forms;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Social jobs, each run as the Military program reaches it after the login against the game
    /// server stand-in.
    /// </summary>
    public class SocialTests
    {
        /// <summary>
        /// A chat author's profile shows their character and their note; going to them on the map
        /// opens the global map at their position.
        /// </summary>
        [Fact]
        public void AnotherPlayersProfileOpensFromTheChatAndGoesToTheMap() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var strip = new BottomChatItemContext();
            strip.Set(ChatTab.Global);
            strip.Enable();
            session.Until(() => strip.Messages.Count == 2);
            strip.OnClick();
            session.Frames(3);
            var chat = LoggedIn.Opened<MilitaryChatForm>(f => f.IsOpened).Context;
            session.Until(() => chat.Messages.GlobalChatMessages.Count == 2);
            chat.Messages.GlobalChatMessages.List[1].OnClick();
            session.Frames(3);
            LoggedIn.Opened<ChatUserPopup>(p => p.IsOpened).Context.OnProfileClick();
            session.Frames(3);

            var profile = LoggedIn.Opened<AnotherUserInfoForm>(f => f.IsOpened).Context;
            Assert.Equal(2002, profile.CurrentState.UserId);
            // With the inventory on, it opens on their character, read from the server.
            session.Until(() => profile.CharacterInventory.Name.Value == "Falcon");
            Assert.Equal("5", profile.CharacterInventory.Level.Value);
            profile.Tabs.TabIndex.Set(0);
            session.Until(() => profile.Profile.Name.Value == "Falcon");
            Assert.Contains("40", profile.Profile.MapPos.Value);
            session.Until(() => profile.Profile.OweRaitingContext.OwnRatingItems.Count == 4);

            // The user is on the map, so the map opens.
            profile.Profile.OnGoToOnMap();
            var mainScene = AppViewModel<MainSceneManager>.Impl.Context;
            session.Until(() => !mainScene.SectorActive.Value);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// After a won battle the rate prompt comes after its delay; five stars lead to the store,
        /// and the prompt is not offered again. Low stars lead to the support form instead.
        /// </summary>
        [Fact]
        public void RatePromptSendsAGoodRatingToTheStoreAndALowOneToSupport() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            AppViewModel.Support.TryShowReviewAlert();
            session.Until(() => LoggedIn.Opened<AppRatePopup>(p => p.IsOpened) != null);
            var rate = LoggedIn.Opened<AppRatePopup>(p => p.IsOpened).Context;
            Assert.False(rate.EnableRateButton.Value);
            rate.StarsContext.RateStars.List[4].OnClick();
            Assert.True(rate.EnableRateButton.Value);
            rate.OnRate();
            session.Frames(3);
            LoggedIn.Opened<AlertPopup>(p => p.IsOpened).Context.FirstButtonClickCallback();
            session.Frames(3);
            Assert.Equal(1, AppModel.Settings.Local.GetInt("SupportManager.DoNotShowRateMePopupAgain"));

            AppViewModel.Alerts.Open(PopupType.AppRatePopup);
            session.Frames(3);
            rate = LoggedIn.Opened<AppRatePopup>(p => p.IsOpened).Context;
            rate.StarsContext.RateStars.List[1].OnClick();
            rate.OnRate();
            session.Frames(3);
            LoggedIn.Opened<AlertPopup>(p => p.IsOpened).Context.FirstButtonClickCallback();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<SupportForm>(f => f.IsOpened));
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The profile's invite button opens the virality building on its info tab, which counts
        /// the friends the user invited; the friends tab lists them, and one is invited into the
        /// alliance and written to. The Facebook button tries to sign in and the gifts tab asks
        /// for a permission, which the sign-in service refuses.
        /// </summary>
        [Fact]
        public void ViralityListsInvitedFriendsAndWritesToOne() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var settings = session.OpenForm<SettingsContext>(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.Profile });
            ((ProfileContext)settings.Tabs[(int)SettingsContext.Tab.Profile]).OnInviteFriends();
            session.Frames(3);
            var virality = LoggedIn.Opened<ViralityForm>(f => f.IsOpened).Context;
            Assert.Equal("Logistics center", virality.TitleText.Value);
            Assert.Equal((int)ViralityContext.Tab.ViralityInfo, virality.Tabs.Index);
            var info = (ViralityInfoTabContext)virality.Tabs[(int)ViralityContext.Tab.ViralityInfo];
            session.Until(() => info.AcceptedInvitationsCount.Value == 2);
            info.ConnectControl.OnFBCLick();
            session.Frames(3);
            Assert.False(info.ConnectControl.FacebookIsAuthenticated.Value);
            // The gifts tab asks Facebook for the friends permission; refused, it returns.
            virality.Tabs.TabIndex.Set((int)ViralityContext.Tab.Gifts);
            session.Until(() => virality.Tabs.Index == (int)ViralityContext.Tab.ViralityInfo);

            virality.Tabs.TabIndex.Set((int)ViralityContext.Tab.InvitedFriends);
            var friends = (InvitedFriendsTabContext)virality.Tabs[(int)ViralityContext.Tab.InvitedFriends];
            session.Until(() => friends.Friends.List.Select(f => f.UserNote.SectorName.Value).SequenceEqual(new[] { "Falcon", "Ironclad" }));
            // One is invited into the alliance, the invitation kept with the alliance's.
            friends.Friends.List[1].OnInviteToAlliance();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Alliance.Membership.Invitations.Any(i => i.UserId == 2001); });
            friends.Friends.List[1].OnSendMessage();
            session.Frames(3);
            Assert.Equal(2001, LoggedIn.Opened<MailDialogForm>(f => f.IsOpened).Context.CurrentState.UserId);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// A friends refresh whose friends request Facebook refuses (the sign-in service is not
        /// logged in) ends in an error.
        /// </summary>
        [Fact]
        public void FriendsRefreshThatFacebookRefuses_EndsInAnError()
        {
            var error = false;
            MainLoop.RunUntil(done => new UpdateFacebookFriendsCmd().IfError(() => error = true).IfFinished(() => done.Set()).Execute());
            Assert.True(error);
        }
    }
}
