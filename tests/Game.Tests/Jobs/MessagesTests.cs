using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Chat;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Contacts;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Military.Forms.MailForm;
using Assets.Mobile.Views.Base.Forms;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.Military.Forms;
using Assets.Mobile.Views.Military.Popups;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Messages, mail, chat and news, each run as the Military program reaches it after the login
    /// against the game server stand-in (stubs/GameServer/Areas/Messages.cs).
    /// </summary>
    public class MessagesTests
    {
        /// <summary>
        /// The mailbox lists the user's conversations; a conversation opens from its row, shows
        /// its mail and counts as read, which the next request tells the server.
        /// </summary>
        [Fact]
        public void MailboxOpensAConversationThatIsThenRead() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var mail = session.OpenForm<MilitaryMailFormContext>(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.Mail));
            var dialogs = (MilitaryDialogsMailContext)mail.Tabs[0];
            session.Until(() => dialogs.Dialogs.Count == 2 && dialogs.Dialogs.List.All(d => d.UserNote.SectorName.Value != "???"));
            Assert.Equal(2, mail.UnreadDialogsCount.Value);
            var ironclad = dialogs.Dialogs.List.Single(d => d.UserNote.SectorName.Value == "Ironclad");
            Assert.Equal("Gladly.", ironclad.Message.Value);

            ironclad.OpenDialogWithIndex();
            session.Frames(3);
            var dialog = LoggedIn.Opened<MailDialogForm>(f => f.IsOpened).Context;
            Assert.Equal(2, dialog.DialogMessages.Count);
            Assert.Equal("Ironclad", dialog.User.SectorName.Value);
            session.Until(() => (bool)session.Server.State.GameData["md"]["m"].AsArray().Single(m => (long)m["h"]["i"] == 1)["h"]["r"]);
            using (var user = AppModel.ReadUser())
                Assert.Equal(1, user.Messages.Repository.GetUnreadDialogsCount());
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// Writing a letter opens the contacts (the favourite first); a note on a contact is kept
        /// in the known users and goes to the server with the next request. The black list shows
        /// the blocked players, whose profiles open, and one taken off it leaves it.
        /// </summary>
        [Fact]
        public void ContactsTakeANoteAndTheBlackListLetsOneGo() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var mail = session.OpenForm<MilitaryMailFormContext>(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.Mail));
            var dialogs = (MilitaryDialogsMailContext)mail.Tabs[0];
            dialogs.WriteMessage();
            session.Frames(3);
            var friends = LoggedIn.Opened<MailFriendsForm>(f => f.IsOpened).Context;
            IEnumerable<ContactItemContext> contacts = friends.ContactsList;
            session.Until(() => friends.ContactsList.Count == 2 && contacts.All(c => c.User.SectorName.Value != "???"));
            Assert.Equal(new[] { "Ironclad", "Falcon" }, contacts.Select(c => c.User.SectorName.Value));
            Assert.Equal("Trades uranium", friends.ContactsList[0].Comment.Value);

            friends.ContactsList[1].OpenNotePopup();
            session.Frames(3);
            var note = LoggedIn.Opened<MilitaryContactsNotePopup>(p => p.IsOpened).Context;
            Assert.False(note.HasNote.Value);
            note.Comment.Set("Truce until the tournament");
            note.OnSelectType(FavoriteUserTypeId.Revenge);
            note.OnSave();
            session.Until(() => session.Server.State.GameData["ku"]["k"].AsArray().Any(f => (long)f["u"] == 2002 && (string)f["c"] == "Truce until the tournament"));
            session.Until(() => friends.FavoriteUsersCount.Value == "2 / 2");

            friends.OnBackClick();
            session.Frames(3);
            dialogs.TabIndex.Set((int)MilitaryDialogsMailContext.Categories.BlackList);
            session.Until(() => dialogs.BlackList.Count == 2 && dialogs.BlackList.List.All(b => b.User.SectorName.Value != "???"));
            var raider = dialogs.BlackList.List.Single(b => b.User.SectorName.Value == "Raider");

            // With the notes at their limit, a note on one more player is refused.
            raider.User.OnNoteAddClick();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<AlertPopup>(p => p.IsOpened));
            Assert.Null(LoggedIn.Opened<MilitaryContactsNotePopup>(p => p.IsOpened));
            AppViewModel.Alerts.CloseAllPopups();

            // The blocked player's avatar opens their profile, their character read from the server.
            raider.User.OnAvatarClick();
            session.Frames(3);
            var profile = LoggedIn.Opened<AnotherUserInfoForm>(f => f.IsOpened).Context;
            session.Until(() => profile.CharacterInventory.Name.Value == "Raider");
            Assert.Equal("9", profile.CharacterInventory.Level.Value);
            profile.OnBackClick();
            session.Frames(3);

            raider.OnRemoveClick();
            session.Until(() => dialogs.BlackList.Count == 1);
            using (var user = AppModel.ReadUser())
                Assert.Equal(new long[] { 2004 }, user.Messages.BlackList);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The main scene's chat strip shows the global room's last lines and opens the chat; a
        /// line sent goes to the chat server and comes back with the next refresh. A tap on a
        /// line's author offers mail to them; the chat's language popup moves the regional room
        /// to the language picked, which the user's chat settings keep on the server.
        /// </summary>
        [Fact]
        public void ChatSendsALineWritesToAnAuthorAndChangesLanguage() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var strip = new BottomChatItemContext();
            strip.Set(ChatTab.Global);
            strip.Enable();
            session.Until(() => strip.Messages.Count == 2);
            Assert.Equal("Count me in.", strip.Messages.List[1].Message.Value);
            strip.OnClick();
            session.Frames(3);
            var chat = LoggedIn.Opened<MilitaryChatForm>(f => f.IsOpened).Context;
            session.Until(() => chat.Messages.GlobalChatMessages.Count == 2);
            Assert.False(chat.IsBanned.Value);

            chat.MessageText.Set("  Ready at noon.  ");
            chat.OnSendClick();
            Assert.Equal(string.Empty, chat.MessageText.Value);
            session.Until(() => chat.Messages.GlobalChatMessages.Count == 3);
            Assert.Equal("Ready at noon.", chat.Messages.GlobalChatMessages.List[2].Message.Value);
            Assert.Contains(session.Server.Requests, r => r.Method == "ChatSendMessage" && r.Body.Contains("\"m.2\""));

            chat.Messages.GlobalChatMessages.List[0].OnClick();
            session.Frames(3);
            var author = LoggedIn.Opened<ChatUserPopup>(p => p.IsOpened).Context;
            Assert.Equal("Ironclad", author.UserName.Value);
            Assert.False(author.CanBan.Value);
            author.OnWriteMessage();
            session.Frames(3);
            Assert.Equal(2001, LoggedIn.Opened<MailDialogForm>(f => f.IsOpened).Context.CurrentState.UserId);
            AppViewModel.Forms.OpenPrevious();
            session.Frames(3);

            chat.OnLanguageClick();
            session.Frames(3);
            var languages = LoggedIn.Opened<ChatLanguagePopup>(p => p.IsOpened).Context;
            Assert.True(languages.Languages.Count > 1);
            languages.Languages.List.Single(l => l.LanguageValue == Language.German).OnClick();
            session.Until(() => (string)session.Server.State.GameData["z"]["sc"] == "de-DE");
            session.Until(() => chat.RegionalLanguageName.Value == LanguageHelper.LanguagesLocalizedNames[(int)Language.German]);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The mailbox's news tab lists the news, unread first; an item opens the news form,
        /// which steps to the next one; what was shown counts as read on the server. A news item
        /// with a building goes to it.
        /// </summary>
        [Fact]
        public void NewsOpensFromTheMailboxAndStepsThrough() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var mail = session.OpenForm<MilitaryMailFormContext>(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.News));
            var news = (NewsTabContext)mail.Tabs[(int)MailBaseContext.Tab.News];
            session.Until(() => news.NewsList.Count == 2);
            Assert.Equal(2, mail.UnreadNewsCount.Value);
            Assert.Equal(new[] { "Alliance week", "New season" }, news.NewsList.List.Select(n => n.Title.Value));
            Assert.Equal("The new season starts today.", news.NewsList.List[1].Description.Value);

            news.NewsList.List[1].OnClick();
            session.Frames(3);
            var item = LoggedIn.Opened<MilitaryNewsForm>(f => f.IsOpened).Context;
            Assert.Equal("New season", item.NewsTitle.Value);
            Assert.True(item.ShowNext.Value);
            Assert.False(item.ShowPrevious.Value);
            item.OnNext();
            session.Frames(2);
            Assert.Equal("Alliance week", item.NewsTitle.Value);
            Assert.False(item.ShowNext.Value);
            Assert.True(item.ShowPrevious.Value);
            session.Until(() => session.Server.State.GameData["gm"]["u"].AsArray().Count == 0);
            using (var user = AppModel.ReadUser())
                Assert.Equal(0, user.Messages.GetGlobalMessagesUnreadCount());

            // Its button goes to the building the news names, which the user has.
            Assert.True(item.ShowGoto.Value);
            item.OnGoto();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<ViralityForm>(f => f.IsOpened));
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The alliance's leader edits its chat rooms from the chat: a room the alliance lacks is
        /// created with its name and ranks, renamed and re-permissioned from its own tab (the
        /// stand-in keeps it, so the alliance's next refresh gives it back), then deleted.
        /// </summary>
        [Fact]
        public void TheLeaderCreatesRenamesAndDeletesAnAllianceChatRoom() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var chat = session.OpenForm<ChatContext>(FormType.ChatForm);
            Assert.True(chat.CanEditRooms.Value);
            var settings = OpenRoomSettings(session, chat);
            Assert.True(settings.IsNewChat.Value);
            settings.ChatName.Set("War room");
            settings.OnCreateClick();
            session.Until(() => chat.AllianceMainTabName.Value == "War room");
            Assert.Contains(session.Server.Requests, r => r.Method == "AllianceManager.SetChatRoom" && r.Body.Contains("War room"));

            AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Set(ChatTab.AllianceMain);
            settings = OpenRoomSettings(session, chat);
            Assert.False(settings.IsNewChat.Value);
            settings.ChatName.Set("Council");
            settings.Ranks.List.First(r => r.Rank == AllianceMemberRankId.Recruit).Uncheck();
            settings.OnSaveClick();
            session.Until(() => chat.AllianceMainTabName.Value == "Council");
            new AllianceRefreshCmd().Execute();
            session.Frames(5);
            using (var user = AppModel.ReadUser())
                Assert.DoesNotContain((int)AllianceMemberRankId.Recruit, user.Alliance.Chat.Rooms[(int)AllianceChatRoomId.Main].AllowedRanks);
            Assert.Equal("Council", chat.AllianceMainTabName.Value);

            OpenRoomSettings(session, chat).OnDeleteClick();
            session.Until(() => chat.AllianceMainTabName.Value == string.Empty);
            Assert.Contains(session.Server.Requests, r => r.Method == "AllianceManager.RemoveChatRoom");
            Assert.Empty(session.Errors);
        }));

        private static AllianceChatSettingsContext OpenRoomSettings(LoggedIn session, ChatContext chat)
        {
            chat.OnRoomSettingsClick();
            session.Frames(3);
            return LoggedIn.Opened<AllianceChatSettingsPopup>(p => p.IsOpened).Context;
        }

        /// <summary>
        /// A blank line is not sent; a line the chat server refuses for a ban records the ban,
        /// which the chat then shows, and no further line goes out.
        /// </summary>
        [Fact]
        public void ChatSendsNoBlankLineAndShowsTheServersBan() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var chat = session.OpenForm<ChatContext>(FormType.ChatForm);
            session.Until(() => chat.Messages.GlobalChatMessages.Count == 2);
            chat.MessageText.Set("   ");
            chat.OnSendClick();
            session.Frames(3);
            Assert.DoesNotContain(session.Server.Requests, r => r.Method == "ChatSendMessage");

            var server = session.Server;
            var until = GameServer.Reply.Time(System.DateTime.UtcNow.AddHours(2));
            server.Rewrite = (method, reply) => method != "ChatSendMessage" ? reply
                : GameServer.Reply.Sign("{\"s\":false,\"b\":\"" + until + "\",\"r\":\"Flood\"}", method + server.State.SocialId + server.State.GameAuthKey);
            chat.MessageText.Set("Buy gold here");
            chat.OnSendClick();
            session.Until(() => chat.IsBanned.Value);
            Assert.Equal("Flood", AppModel.Chat.GetBanInfo(AppModel.Chat.RadioRoomId).Reason);
            chat.MessageText.Set("Again");
            chat.OnSendClick();
            session.Frames(3);
            Assert.Single(session.Server.Requests, r => r.Method == "ChatSendMessage");
            Assert.Empty(session.Errors);
        }));
    }
}
