/*
 * Lists the messages, social and support screens, each paired with a lazily built state and, for
 * popups opened through the alerts manager, that manager. Each state is a lambda, so the user's
 * data is read only when an opening's state is asked for, not when the list is enumerated. The
 * helpers below read the signed-in user inside a using block and pick its first conversation or
 * first news. A user with no conversations or no news makes those states throw from First().
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Forms.Faq;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.MailFriends;
using Assets.Mobile.ViewModel.Base.Forms.News;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Forms.Virality;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The messages, social and support screens as their openers open them, from the signed-in
    /// user's data: the first conversation's player, the first news, the desk's first article.
    /// </summary>
    public sealed class MessagesScreens : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            // The getter is an iterator, so each enumeration yields fresh ScreenOpening objects
            // with new lambdas. Openings without a State (the rate and Google Play popups) are
            // opened with no state at all.
            get
            {
                // DialogsListItem, ChatUserContext, FriendsListItem
                yield return new ScreenOpening { Screen = FormType.MailDialogForm, State = () => new MailDialogContext.State { UserId = Player() } };
                // MilitaryDialogsMailContext.WriteMessage
                yield return new ScreenOpening { Screen = FormType.MailFriendsForm, State = () => new MailFriendsContext.State { FilterType = MailFriendsContext.FriendsFilterType.All } };
                // MilitaryDeepLinkHelper, QuestTransferBaseContext
                yield return new ScreenOpening { Screen = FormType.MailForm, State = () => new MailBaseContext.State(MailBaseContext.Tab.Mail) };
                // NewsItemContext.OnClick
                yield return new ScreenOpening { Screen = FormType.NewsForm, State = () => News() };
                // UserNoteContext.OnAvatarClick
                yield return new ScreenOpening { Screen = FormType.AnotherUserInfoForm, State = () => new AnotherUserInfoContext.State { UserId = Player() } };
                // ProfileContext.OnInviteFriends
                yield return new ScreenOpening { Screen = FormType.ViralityForm, State = () => new ViralityContext.State(ViralityContext.Tab.ViralityInfo) };
                // HelpContext.OnHelp, FaqCategoryListItem.OnCategoryClick
                yield return new ScreenOpening { Screen = FormType.FaqForm, State = () => AppViewModel.KayakoSupport.Faq };
                // The knowledgebase is queried each time this state is built, and the first
                // article returned is used; an empty result makes First throw.
                yield return new ScreenOpening { Screen = FormType.FaqArticleForm, State = () => new FaqArticleFormContext.State { Article = AppViewModel.KayakoSupport.Client.Knoweledgebase.GetKnowledgebaseArticles(null, "en").First() } };
                // SupportFormContext.CreateTicket
                yield return new ScreenOpening { Screen = FormType.SupportTicketsManagerForm, State = () => new SupportTicketsManagerContext.State { ShowTicketsList = true } };
                // UserNoteContext.OnNoteAddClick
                yield return new ScreenOpening { Screen = PopupType.ContactsNotePopup, State = () => new ContactsNoteContext.State { UserNote = Note() }, Manager = () => AppViewModel.Alerts };
                // ChatContext: a tap on a line's author
                yield return new ScreenOpening { Screen = PopupType.ChatUserPopup, State = () => new ChatUserContext.State { UserId = Player(), UserName = AppModel.UserNotes[Player()].SectorName, Tab = ChatTab.Global } };
                // ChatContext.OnRoomSettingsClick
                yield return new ScreenOpening { Screen = PopupType.AllianceChatSettingsPopup, State = () => new AllianceChatSettingsContext.State { Room = AllianceChatRoomId.Main } };
                // SupportManager.TryShowReviewAlert
                yield return new ScreenOpening { Screen = PopupType.AppRatePopup, Manager = () => AppViewModel.Alerts };
                // LevelUpManagerContext
                yield return new ScreenOpening { Screen = PopupType.GooglePlayPopup, Manager = () => AppViewModel.Alerts };
            }
        }

        /// <summary>
        /// The player of the user's first conversation.
        /// </summary>
        private static long Player()
        {
            // The user is read and disposed for every call, so each opening that uses Player()
            // takes its own read. Only the long id leaves the using block.
            using (var user = AppModel.ReadUser())
                return user.Messages.Repository.Dialogs.First().UserId;
        }

        /// <summary>
        /// Builds the note context that the contacts note popup edits, bound to the first
        /// conversation's player.
        /// </summary>
        private static UserNoteContext Note()
        {
            var note = new UserNoteContext();
            // Set is given the id from Player(), which does its own read of the user, separate
            // from any other state built here.
            note.Set(Player());
            return note;
        }

        private static NewsContext.State News()
        {
            // Index 0 matches taking the first global message, so the news form starts on the item
            // it was handed.
            using (var user = AppModel.ReadUser())
                return new NewsContext.State { Message = user.Messages.GlobalMessages.First(), Index = 0 };
        }
    }
}
