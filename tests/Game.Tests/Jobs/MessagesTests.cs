using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Contacts;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Mobile.ViewModel.Military.Forms.MailForm;
using Assets.Mobile.Views.Base.Forms;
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
            session.Until(() => (bool)session.Server.State.GameData["md"]["m"][0]["h"]["r"]);
            using (var user = AppModel.ReadUser())
                Assert.Equal(1, user.Messages.Repository.GetUnreadDialogsCount());
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// Writing a letter opens the contacts (the favourite first); a note on a contact is kept
        /// in the known users and goes to the server with the next request. The black list shows
        /// the blocked players, and one taken off it leaves it.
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
            dialogs.BlackList.List.Single(b => b.User.SectorName.Value == "Raider").OnRemoveClick();
            session.Until(() => dialogs.BlackList.Count == 1);
            using (var user = AppModel.ReadUser())
                Assert.Equal(new long[] { 2004 }, user.Messages.BlackList);
            Assert.Empty(session.Errors);
        }));
    }
}
