using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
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
    /// The chat: which tabs the user has (global, regional, and the alliance rooms they may enter),
    /// the current tab, the language of the regional room, and the chat form's input, bans and
    /// room settings. The main scene keeps one as its chat; the form's actions work on that one's
    /// current tab, which the swipe views set.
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

        private static readonly ChatTab[] Tabs = (ChatTab[]) Enum.GetValues(typeof(ChatTab));

        public readonly Property<ChatTab> CurrentTab = new Property<ChatTab>(ChatTab.Global);
        public readonly Property<Language> RegionalChatLanaguage = new Property<Language>();
        public readonly EventNoExcept TabsChanged = new EventNoExcept("ChatContext.TabsChanged");
        public readonly EventNoExcept RegionChanged = new EventNoExcept("ChatContext.RegionChanged");

        public readonly ChatMessagesContext Messages = new ChatMessagesContext();
        public readonly StringProperty MessageText = new StringProperty();
        public readonly StringProperty AllianceMainTabName = new StringProperty();
        public readonly StringProperty AllianceTrustedTabName = new StringProperty();
        public readonly StringProperty RegionalLanguageName = new StringProperty();
        public readonly BoolProperty IsBanned = new BoolProperty();
        public readonly StringProperty BanText = new StringProperty();
        public readonly BoolProperty CanEditRooms = new BoolProperty();

        /// <summary>
        /// Global and regional rooms are always there.
        /// </summary>
        private readonly BoolProperty[] _activeTabs = Tabs.Select(t => new BoolProperty(t == ChatTab.Global || t == ChatTab.Regional)).ToArray();

        private long? _allianceId;

        /// <summary>
        /// The main scene's chat, whose current tab the form's actions use; this one itself while
        /// the main scene has none.
        /// </summary>
        private ChatContext _shared;

        public ChatContext()
        {
            Messages.ClickCallback = OnUserClick;
        }

        #region Tabs and rooms

        public IEnumerable<ChatTab> ActiveTabs
        {
            get { return Tabs.Where(t => _activeTabs[(int) t].Value).ToList(); }
        }

        public ReadProperty<bool> IsChatTabActive(ChatTab tab)
        {
            return _activeTabs[(int) tab];
        }

        public bool IsAllianceChatTab(ChatTab tab)
        {
            return tab == ChatTab.Alliance || tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted;
        }

        /// <summary>
        /// Null while the chat holds no room for the tab.
        /// </summary>
        public ChatRoom GetRoom(ChatTab tab)
        {
            return AppModel.Chat.GetRoom(GetRoomId(tab));
        }

        private string GetRoomId(ChatTab tab)
        {
            switch (tab)
            {
                case ChatTab.Global:
                    return AppModel.Chat.RadioRoomId;
                case ChatTab.Regional:
                    return AppModel.Chat.GetRegionalRoomId(RegionalChatLanaguage.Value);
                case ChatTab.Alliance:
                    return AppModel.Chat.AllianceRoomId;
                default:
                    return _allianceId.HasValue
                        ? AppModel.Chat.GetCustomAllianceRoomId(_allianceId.Value, (AllianceChatRoomId) AllianceChatTabRoomsIds[(int) tab])
                        : null;
            }
        }

        /// <summary>
        /// The regional room's language: the one picked in the chat settings, else the game's.
        /// </summary>
        public static Language GetRegionalChatLanguage(UserReadGuard user)
        {
            var settings = user.ChatSettings.Get();
            return LanguageHelper.GetLanguage(settings != null && !string.IsNullOrEmpty(settings.SelectedRegionalChat)
                ? settings.SelectedRegionalChat
                : user.GameSettings.LocaleName);
        }

        private static bool IsTabAvailable(UserReadGuard user, ChatTab tab)
        {
            switch (tab)
            {
                case ChatTab.Global:
                case ChatTab.Regional:
                    return true;
                case ChatTab.Alliance:
                    // Invited members get no alliance room.
                    return AppModel.Chat.AllianceRoomId != null;
                default:
                    // An alliance's own room is open to the ranks it allows.
                    AllianceChatRoomData room;
                    var rooms = user.Alliance.Chat.RoomsFromUser;
                    return AppModel.Settings.Features.ChatRoomsEnabled && user.Alliance.UserRankId != null && rooms != null
                           && rooms.TryGetValue(AllianceChatTabRoomsIds[(int) tab], out room)
                           && room.AllowedRanks.Contains((int) user.Alliance.UserRankId.Value);
            }
        }

        #endregion

        #region Refresh

        protected override void OnEnabled()
        {
            var mainScene = AppViewModel<MainSceneManager>.Impl.Context;
            _shared = mainScene != null ? mainScene.Chat : this;
            _shared.CurrentTab.OnChange += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            _shared.CurrentTab.OnChange -= MarkAsDirty;
        }

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-chatForm-formTitle");

            // Bans in the global and regional rooms are kept by the chat server; the command asks
            // only when the known ones are older than a minute.
            new ChatGetBanInfoCmd(new[] { AppModel.Chat.RadioRoomId, AppModel.Chat.GetRegionalRoomId(GetRegionalChatLanguage(user)) })
                .IfOk(MarkAsDirty)
                .Execute();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(AppModel.Chat.OnChatUpdated);
            Subscriber.Enable(user.ChatSettings.ChatChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.Alliance.Chat.OnRoomsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            _allianceId = user.Alliance.HasAlliance ? user.Alliance.UserAllianceId : null;

            if (RegionalChatLanaguage.Set(GetRegionalChatLanguage(user)))
                RegionChanged.Enqueue();
            string languageName;
            RegionalLanguageName.Set(LanguageHelper.LanguagesLocalizedNames.TryGetValue((int) RegionalChatLanaguage.Value, out languageName) ? languageName : string.Empty);

            var tabsChanged = false;
            foreach (var tab in Tabs)
                tabsChanged |= _activeTabs[(int) tab].Set(IsTabAvailable(user, tab));
            if (tabsChanged)
                TabsChanged.Enqueue();
            // A tab that is gone leaves the user in the global room.
            if (!_activeTabs[(int) CurrentTab.Value].Value)
                CurrentTab.Set(ChatTab.Global);

            AllianceMainTabName.Set(GetAllianceRoomName(user, AllianceChatRoomId.Main));
            AllianceTrustedTabName.Set(GetAllianceRoomName(user, AllianceChatRoomId.Trusted));
            CanEditRooms.Set(AppModel.Settings.Features.ChatRoomsEnabled && user.Alliance.HasAlliance && user.Alliance.UserRankId == AllianceMemberRankId.Leader);

            RefreshBan(user, _shared.CurrentTab.Value);
        }

        private static string GetAllianceRoomName(UserReadGuard user, AllianceChatRoomId roomId)
        {
            AllianceChatRoomData room;
            return user.Alliance.Chat.Rooms != null && user.Alliance.Chat.Rooms.TryGetValue((int) roomId, out room) ? room.Name : string.Empty;
        }

        /// <summary>
        /// Alliance rooms keep their bans in the alliance; the other rooms' bans come from the chat
        /// server.
        /// </summary>
        private void RefreshBan(UserReadGuard user, ChatTab tab)
        {
            var now = AppModel.ServerTime.UtcNow;
            DateTime? bannedUntil = null;
            string reason = null;

            if (IsAllianceChatTab(tab))
            {
                AllianceChatRoomData room;
                AllianceChatBannedMember member;
                if (user.Alliance.Chat.Rooms != null && user.Alliance.Chat.Rooms.TryGetValue(AllianceChatTabRoomsIds[(int) tab], out room)
                    && room.BannedMembers != null && room.BannedMembers.TryGetValue(user.Id, out member))
                    bannedUntil = member.BannedUntil;
            }
            else
            {
                var ban = AppModel.Chat.GetBanInfo(GetRoomId(tab));
                if (ban != null)
                {
                    bannedUntil = ban.BannedUnil;
                    reason = ban.Reason;
                }
            }

            IsBanned.Set(bannedUntil.HasValue && bannedUntil.Value > now);
            BanText.Set(IsBanned
                ? Localizer.Instance.Localize("forms-chatForm-bannedUntil", Localizer.GetLocalDateTimeString(bannedUntil.Value), reason ?? string.Empty)
                : string.Empty);
        }

        #endregion

        #region Actions

        public void OnSendClick()
        {
            var text = (MessageText.Value ?? string.Empty).Trim();
            if (text.Length == 0 || IsBanned)
                return;
            if (text.Length > ChatSendMessageCmd.MaxMessageLength)
                text = text.Substring(0, ChatSendMessageCmd.MaxMessageLength);

            var room = _shared.GetRoom(_shared.CurrentTab.Value);
            if (room == null)
                return;

            MessageText.Set(string.Empty);
            // A refused message records the ban, which the refresh then shows.
            new ChatSendMessageCmd(text, room.RoomId).IfOk(MarkAsDirty).Execute();
        }

        private void OnUserClick(long userId, string userName)
        {
            AppViewModel.Popups.Open(PopupType.ChatUserPopup, new ChatUserContext.State
            {
                UserId = userId,
                UserName = userName,
                Tab = _shared.CurrentTab.Value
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
            if (!CanEditRooms)
                return;

            var tab = _shared.CurrentTab.Value;
            var room = AllianceChatRoomId.Main;
            if (tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted)
                room = (AllianceChatRoomId) AllianceChatTabRoomsIds[(int) tab];
            else
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var rooms = user.Alliance.Chat.Rooms;
                    if (rooms != null && rooms.ContainsKey((int) AllianceChatRoomId.Main) && !rooms.ContainsKey((int) AllianceChatRoomId.Trusted))
                        room = AllianceChatRoomId.Trusted;
                }
            }

            AppViewModel.Popups.Open(PopupType.AllianceChatSettingsPopup, new AllianceChatSettingsContext.State
            {
                Room = room,
                OnClose = r => MarkAsDirty()
            });
        }

        #endregion
    }
}
