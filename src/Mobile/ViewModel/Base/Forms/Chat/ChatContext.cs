/*
 * Builds the chat form's view state from the main scene's chat context and the user's alliance. On
 * open it asks for the ban info of the global and the regional room. Each refresh then sets the
 * regional language name, the alliance room names, the right to edit rooms and the ban for the
 * current tab. The form refreshes on chat updates, region changes, alliance and room changes, and
 * on each tab switch through a handler that lives between OnEnabled and OnDisabled. Sending trims
 * and cuts the text and posts it to the current tab's room; clicks on a user, the language or room
 * settings open popups.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Chat
{
    /// <summary>
    /// The chat form: the messages of each tab, the input and sending, the user's ban in the room
    /// shown, and the alliance rooms' settings. Which tab is shown and which tabs there are is the
    /// main scene's chat state, which the swipe views set.
    /// </summary>
    public class ChatContext : FormContext
    {
        /// <summary>
        /// The alliance room of each tab, indexed by ChatTab. Tabs outside an alliance's own rooms
        /// have Common, the alliance's general room.
        /// </summary>
        public static readonly int[] AllianceChatTabRoomsIds =
        {
            (int) AllianceChatRoomId.Common,
            (int) AllianceChatRoomId.Common,
            (int) AllianceChatRoomId.Common,
            (int) AllianceChatRoomId.Main,
            (int) AllianceChatRoomId.Trusted
        };

        public readonly ChatMessagesContext Messages = new ChatMessagesContext();
        public readonly StringProperty MessageText = new StringProperty();
        public readonly StringProperty AllianceMainTabName = new StringProperty();
        public readonly StringProperty AllianceTrustedTabName = new StringProperty();
        public readonly StringProperty RegionalLanguageName = new StringProperty();
        public readonly BoolProperty IsBanned = new BoolProperty();
        public readonly StringProperty BanText = new StringProperty();
        /// <summary>
        /// True only while the chat rooms feature is on and the user is the leader of an alliance;
        /// OnRoomSettingsClick checks it again.
        /// </summary>
        public readonly BoolProperty CanEditRooms = new BoolProperty();

        public ChatContext()
        {
            // A click on a name in the message list goes to OnUserClick.
            Messages.ClickCallback = OnUserClick;
        }

        /// <summary>
        /// Read anew on each access; it holds the current tab, the regional language and the room
        /// of each tab.
        /// </summary>
        private static MainSceneChatContext Chat
        {
            get { return AppViewModel<MainSceneManager>.Impl.Context.Chat; }
        }

        #region Refresh

        protected override void OnEnabled()
        {
            // The tab switch is not among the subscribed events, so this handler is what makes
            // Refresh redo the ban for the new tab; OnDisabled removes it, so a closed form stops
            // refreshing.
            Chat.CurrentTab.OnChange += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            Chat.CurrentTab.OnChange -= MarkAsDirty;
        }

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-chatForm-formTitle");

            // Bans in the global and regional rooms are kept by the chat server; the command asks
            // only when the known ones are older than a minute.
            new ChatGetBanInfoCmd(new[] { AppModel.Chat.RadioRoomId, AppModel.Chat.GetRegionalRoomId(Chat.RegionalChatLanaguage.Value) })
                .IfOk(MarkAsDirty)
                .Execute();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(AppModel.Chat.OnChatUpdated);
            Subscriber.Enable(Chat.RegionChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.Alliance.Chat.OnRoomsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            string languageName;
            // A language without a localized name shows as empty text.
            RegionalLanguageName.Set(LanguageHelper.LanguagesLocalizedNames.TryGetValue((int) Chat.RegionalChatLanaguage.Value, out languageName) ? languageName : string.Empty);
            AllianceMainTabName.Set(GetAllianceRoomName(user, AllianceChatRoomId.Main));
            AllianceTrustedTabName.Set(GetAllianceRoomName(user, AllianceChatRoomId.Trusted));
            CanEditRooms.Set(AppModel.Settings.Features.ChatRoomsEnabled && user.Alliance.HasAlliance && user.Alliance.UserRankId == AllianceMemberRankId.Leader);
            RefreshBan(user, Chat.CurrentTab.Value);
        }

        private static string GetAllianceRoomName(UserReadGuard user, AllianceChatRoomId roomId)
        {
            AllianceChatRoomData room;
            // Rooms is null until the alliance chat data is known; a null or missing room gives an
            // empty tab name.
            return user.Alliance.Chat.Rooms != null && user.Alliance.Chat.Rooms.TryGetValue((int) roomId, out room) ? room.Name : string.Empty;
        }

        /// <summary>
        /// Alliance rooms keep their bans in the alliance; the other rooms' bans come from the chat
        /// server.
        /// </summary>
        private void RefreshBan(UserReadGuard user, ChatTab tab)
        {
            DateTime? bannedUntil = null;
            string reason = null;

            if (Chat.IsAllianceChatTab(tab))
            {
                AllianceChatRoomData room;
                AllianceChatBannedMember member;
                // The tab's number indexes the room table, e.g. tab 4 reads the Trusted room. For
                // alliance rooms only the end time is known, so the reason stays null.
                if (user.Alliance.Chat.Rooms != null && user.Alliance.Chat.Rooms.TryGetValue(AllianceChatTabRoomsIds[(int) tab], out room)
                    && room.BannedMembers != null && room.BannedMembers.TryGetValue(user.Id, out member))
                    bannedUntil = member.BannedUntil;
            }
            else
            {
                var chatRoom = Chat.GetRoom(tab);
                var ban = chatRoom != null ? AppModel.Chat.GetBanInfo(chatRoom.RoomId) : null;
                if (ban != null)
                {
                    bannedUntil = ban.BannedUnil;
                    reason = ban.Reason;
                }
            }

            // A ban whose end has already passed counts as none, which also clears the text below.
            IsBanned.Set(bannedUntil.HasValue && bannedUntil.Value > AppModel.ServerTime.UtcNow);
            // The end time is shown in local time; a null reason becomes empty text.
            BanText.Set(IsBanned
                ? Localizer.Instance.Localize("forms-chatForm-bannedUntil", Localizer.GetLocalDateTimeString(bannedUntil.Value), reason ?? string.Empty)
                : string.Empty);
        }

        #endregion

        #region Actions

        public void OnSendClick()
        {
            // Null input counts as empty, so blank or whitespace-only text is never sent, nor is
            // anything sent while banned.
            var text = (MessageText.Value ?? string.Empty).Trim();
            if (text.Length == 0 || IsBanned)
                return;
            // Text over the limit is cut to MaxMessageLength characters rather than refused.
            if (text.Length > ChatSendMessageCmd.MaxMessageLength)
                text = text.Substring(0, ChatSendMessageCmd.MaxMessageLength);

            var room = Chat.GetRoom(Chat.CurrentTab.Value);
            // A tab with no room, so there is nowhere to send.
            if (room == null)
                return;

            // The input is cleared before the command runs, whatever its answer.
            MessageText.Set(string.Empty);
            // A refused message records the ban, which the refresh then shows.
            new ChatSendMessageCmd(text, room.RoomId).IfOk(MarkAsDirty).Execute();
        }

        private void OnUserClick(long userId, string userName)
        {
            // The popup gets the current tab along with the user's id and name.
            AppViewModel.Popups.Open(PopupType.ChatUserPopup, new ChatUserContext.State
            {
                UserId = userId,
                UserName = userName,
                Tab = Chat.CurrentTab.Value
            });
        }

        public void OnLanguageClick()
        {
            AppViewModel.Popups.Open(PopupType.ChatLanguagePopup);
        }

        /// <summary>
        /// Edits the alliance room of the current tab; from another tab it creates the first room
        /// the alliance lacks.
        /// </summary>
        public void OnRoomSettingsClick()
        {
            // Without the right computed in Refresh, a click does nothing.
            if (!CanEditRooms)
                return;

            var tab = Chat.CurrentTab.Value;
            // Main is the default: from a non-alliance tab it stays Main when there are no rooms,
            // when Main is missing, or when both rooms exist.
            var room = AllianceChatRoomId.Main;
            if (tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted)
                room = (AllianceChatRoomId) AllianceChatTabRoomsIds[(int) tab];
            else
            {
                // The alliance rooms are read under a user guard that is disposed before the popup
                // opens.
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var rooms = user.Alliance.Chat.Rooms;
                    // Only Main present and Trusted missing selects Trusted, the room still to
                    // create.
                    if (rooms != null && rooms.ContainsKey((int) AllianceChatRoomId.Main) && !rooms.ContainsKey((int) AllianceChatRoomId.Trusted))
                        room = AllianceChatRoomId.Trusted;
                }
            }

            // Closing the popup marks the form dirty, so a renamed or created room shows in the
            // tab names at once.
            AppViewModel.Popups.Open(PopupType.AllianceChatSettingsPopup, new AllianceChatSettingsContext.State
            {
                Room = room,
                OnClose = r => MarkAsDirty()
            });
        }

        #endregion
    }
}
