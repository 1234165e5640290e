using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    /// <summary>
    /// The chat state the main scene shares with the chat screens: the chat tab shown, which tabs
    /// have a room, and the language of the regional chat. TabsChanged is raised when the set of
    /// tabs changes and RegionChanged when the regional language does.
    /// </summary>
    public class MainSceneChatContext : RefreshableContext
    {
        public readonly Property<ChatTab> CurrentTab = new Property<ChatTab>(ChatTab.Global);
        public readonly Property<Language> RegionalChatLanaguage = new Property<Language>();

        public readonly UserEvent TabsChanged = new UserEvent("MainSceneChatContext.TabsChanged");
        public readonly UserEvent RegionChanged = new UserEvent("MainSceneChatContext.RegionChanged");

        private static readonly ChatTab[] Tabs = (ChatTab[]) Enum.GetValues(typeof(ChatTab));

        private readonly Dictionary<ChatTab, BoolProperty> _activeTabs = Tabs.ToDictionary(tab => tab, tab => new BoolProperty());

        /// <summary>
        /// The tabs that have a room, in ChatTab order.
        /// </summary>
        public IEnumerable<ChatTab> ActiveTabs
        {
            get { return Tabs.Where(tab => _activeTabs[tab].Value).ToList(); }
        }

        public BoolProperty IsChatTabActive(ChatTab tab)
        {
            return _activeTabs[tab];
        }

        public bool IsAllianceChatTab(ChatTab tab)
        {
            return tab == ChatTab.Alliance || tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted;
        }

        /// <summary>
        /// Null while the tab has no room.
        /// </summary>
        public ChatRoom GetRoom(ChatTab tab)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return AppModel.Chat.GetRoom(GetRoomId(user, tab));
            }
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(AppModel.Chat.OnChatUpdated);
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.ChatSettings.ChatChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (RegionalChatLanaguage.Set(GetRegionalLanguage(user)))
                RegionChanged.Enqueue();

            var changed = false;
            foreach (var tab in Tabs)
                changed |= _activeTabs[tab].Set(AppModel.Chat.GetRoom(GetRoomId(user, tab)) != null);

            if (!changed)
                return;

            // A tab that lost its room, e.g. on leaving the alliance, gives way to the global chat.
            if (!_activeTabs[CurrentTab.Value].Value)
                CurrentTab.Set(ChatTab.Global);
            TabsChanged.Enqueue();
        }

        private static string GetRoomId(UserReadGuard user, ChatTab tab)
        {
            var chat = AppModel.Chat;
            switch (tab)
            {
                case ChatTab.Global:
                    return chat.RadioRoomId;
                case ChatTab.Regional:
                    return chat.GetRegionalRoomId(GetRegionalLanguage(user));
                case ChatTab.Alliance:
                    return chat.AllianceRoomId;
                case ChatTab.AllianceMain:
                    return GetCustomRoomId(user, AllianceChatRoomId.Main);
                case ChatTab.AllianceTrusted:
                    return GetCustomRoomId(user, AllianceChatRoomId.Trusted);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A regional chat the user never picked (or a user with no chat settings stored) is the one of
        /// the game's language.
        /// </summary>
        private static Language GetRegionalLanguage(UserReadGuard user)
        {
            var selected = (user.ChatSettings.Get() ?? new UserChatSettings()).SelectedRegionalChat;
            return string.IsNullOrEmpty(selected) ? AppModel.GetCurrentLanguage() : LanguageHelper.GetLanguage(selected);
        }

        /// <summary>
        /// The custom alliance rooms exist only with the chat rooms feature, and only those the
        /// user's rank may enter have a room.
        /// </summary>
        private static string GetCustomRoomId(UserReadGuard user, AllianceChatRoomId roomId)
        {
            if (!AppModel.Settings.Features.ChatRoomsEnabled || user.Alliance.UserAllianceId == null)
                return null;
            return AppModel.Chat.GetCustomAllianceRoomId(user.Alliance.UserAllianceId.Value, roomId);
        }
    }
}
