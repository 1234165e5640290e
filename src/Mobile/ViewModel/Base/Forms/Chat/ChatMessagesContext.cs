/*
 * Keeps one list of chat row contexts per chat tab and refills them from the chat rooms whenever
 * chat, alliance rooms, alliance data or the selected region change. Only tabs reported active are
 * refilled, each with at most the newest fifty messages of its room. For the alliance tabs it also
 * tracks which members are under an active ban. When the current tab is refilled, the banned ids
 * are saved; CheckBans later compares the live ban list with that saved set and updates the rows'
 * ban flags without rebuilding them. Every method finds a tab's rows through the map built in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.Model.Gameplay.Chat.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.Chat
{
	public class ChatMessagesContext : RefreshableContext
	{
		/// <summary>
		/// Cap on rows per tab; older messages beyond it are not shown.
		/// </summary>
		private const int MaxMessagesPerChat = 50;

		public readonly ContextList<ChatFormItemContext> GlobalChatMessages = new ContextList<ChatFormItemContext>();
		public readonly ContextList<ChatFormItemContext> RegionalChatMessages = new ContextList<ChatFormItemContext>();
        public readonly ContextList<ChatFormItemContext> AllianceChatMessages = new ContextList<ChatFormItemContext>();
        public readonly ContextList<ChatFormItemContext> AllianceMainChatMessages = new ContextList<ChatFormItemContext>();
        public readonly ContextList<ChatFormItemContext> AllianceTrustedChatMessages = new ContextList<ChatFormItemContext>();
		/// <summary>
		/// Keyed by the integer value of ChatTab. Only the five tabs added in the constructor can
		/// be looked up.
		/// </summary>
		private readonly Dictionary<int, ContextList<ChatFormItemContext>> _messageLists;

		/// <summary>
		/// Copied into every row state, so it must be set before FillMessages for rows to react to
		/// clicks.
		/// </summary>
		public Action<long, string> ClickCallback;
        /// <summary>
        /// Tab and active banned ids recorded by SaveBanInfo. CheckBans compares against them to
        /// decide whether rows need new ban flags.
        /// </summary>
        private ChatTab _savedBanInfoTab;
	    private readonly List<long> _savedBannedInfo = new List<long>();

        public ChatMessagesContext()
        {
			_messageLists = new Dictionary<int, ContextList<ChatFormItemContext>>
			{
				{(int)ChatTab.Global, GlobalChatMessages},
				{(int)ChatTab.Regional, RegionalChatMessages},
				{(int) ChatTab.Alliance, AllianceChatMessages},
                {(int) ChatTab.AllianceMain, AllianceMainChatMessages},
                {(int) ChatTab.AllianceTrusted, AllianceTrustedChatMessages}
			};
		}
        
        public void ReadCurrentChatMessages(ChatTab tab)
        {
            if (_messageLists != null)
            {
                // Marks every row of the tab as read, which also reports each stored message to
                // the chat model.
                foreach (var message in _messageLists[(int)tab])
                {
                    message.MarkAsRead();
                }
            }
        }

		protected override void Subscribe(UserReadGuard user)
		{
		    Subscriber.Enable(AppModel.Chat.OnChatUpdated);
		    Subscriber.Enable(user.Alliance.Chat.OnRoomsChanged);
		    Subscriber.Enable(user.Alliance.OnChanged);

            // The normalized subscription, which pairs with RefreshOnNormalized and so with
            // CheckBans, is enabled only while the user is in an alliance.
            if (user.Alliance.UserInAlliance)
            {
                Subscriber.EnableOnNormalized(user);
            }

			Subscriber.Enable(AppViewModel<MainSceneManager>.Impl.Context.Chat.RegionChanged);
        }

        protected override void Refresh(UserReadGuard user)
		{
		    FillMessages(user);
		}

		public void FillMessages(UserReadGuard user)
		{
			foreach (var pair in _messageLists)
			{
				// Inactive tabs keep their old rows.
				if (AppViewModel<MainSceneManager>.Impl.Context.Chat.IsChatTabActive((ChatTab)pair.Key).Value)
					pair.Value.Set(user, GetRoomMessages((ChatTab)pair.Key, user));
			}
		}

		private IEnumerable<ChatFormItemContext.State> GetRoomMessages(ChatTab tab, UserReadGuard user)
		{
			// Returns null when the chat context has no room for the tab.
			var room = AppViewModel<MainSceneManager>.Impl.Context.Chat.GetRoom(tab);
			if (room == null)
                return null;

            var isAlliance = AppViewModel<MainSceneManager>.Impl.Context.Chat.IsAllianceChatTab(tab);

		    // Ban info is saved only for the tab currently shown, and only for the three alliance
		    // tabs.
		    if (user.Alliance.Chat.Rooms != null && AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab == tab)
		    {
		        if (tab == ChatTab.Alliance || tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted)
		        {
		            var roomId = ChatContext.AllianceChatTabRoomsIds[(int)tab];
		            AllianceChatRoomData data;
		            if (user.Alliance.Chat.Rooms.TryGetValue(roomId, out data))
		            {
		                SaveBanInfo(tab, data.BannedMembers);
		            }
		        }
		    }

			// Takes the newest messages. With 120 messages, count is 50 and the range starts at
			// 70; with 30 messages, it starts at 0 and takes all 30.
			var count = Math.Min(room.Messages.Count, MaxMessagesPerChat);

			// The Select is deferred, so the ban check and ClickCallback are read when the list
			// consumes the sequence.
			return room.Messages
				.GetRange(room.Messages.Count - count, count)
                .Select(message =>
		                    {
		                        var isBanned = false;
                                // Only messages with a positive user id in alliance tabs are
                                // checked. A ban counts only while its end time is still ahead of
                                // server time.
                                if (message.UserId > 0 && (tab == ChatTab.Alliance || tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted) && user.Alliance.Chat.Rooms != null)
		                        {
                                    var roomId = ChatContext.AllianceChatTabRoomsIds[(int)tab];
                                    AllianceChatRoomData data;
                                    if (user.Alliance.Chat.Rooms.TryGetValue(roomId, out data) && data.BannedMembers != null)
                                    {
                                        AllianceChatBannedMember bannedMember;
                                        isBanned = data.BannedMembers.TryGetValue(message.UserId, out bannedMember) &&
                                                   bannedMember.BannedUntil > AppModel.ServerTime.UtcNow;
                                    }
		                        }

		                        return new ChatFormItemContext.State
		                               {
		                                   IsAllianceMessage = isAlliance,
		                                   Message = message,
		                                   OnClick = ClickCallback,
		                                   RoomId = room.RoomId,
                                           Banned = isBanned
		                               };
		                    }
			);
		}

        /// <summary>
        /// Clears the saved ids and refills them with members whose ban has not yet ended. A null
        /// dictionary leaves the set empty but still records the tab.
        /// </summary>
        private void SaveBanInfo(ChatTab tab, Dictionary<long, AllianceChatBannedMember> bannedMembers)
        {
            _savedBanInfoTab = tab;
            _savedBannedInfo.Clear();
            if (bannedMembers != null)
            {
                foreach (var bannedMemmber in bannedMembers.Where(member => AppModel.ServerTime.UtcNow < member.Value.BannedUntil))
                {
                    _savedBannedInfo.Add(bannedMemmber.Key);
                }
            }
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            CheckBans(user);
        }

        public void CheckBans(UserReadGuard user)
        {
            // Without an alliance, the context is marked dirty and resubscribed, so Subscribe
            // re-evaluates the membership-dependent subscription.
            if (!user.Alliance.HasAlliance)
            {
                MarkAsDirtyAndResubscribe();
                return;
            }

            if (user.Alliance.Chat.Rooms == null)
                return;

            var currentTab = AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Value;
            if (currentTab != ChatTab.Alliance && currentTab != ChatTab.AllianceMain && currentTab != ChatTab.AllianceTrusted)
                return;

            var roomId = ChatContext.AllianceChatTabRoomsIds[(int)currentTab];
            AllianceChatRoomData roomData;
            if (!user.Alliance.Chat.Rooms.TryGetValue(roomId, out roomData))
                return;

            // Only the count of active bans and the tab are compared. For example, two saved ids
            // and three active bans now trigger a re-save. The current tab's rows are then walked,
            // and each row's flag is set from whether its author id is among the saved ids.
            var bannedCount = roomData.BannedMembers == null ? 0 : roomData.BannedMembers.Count(pair => pair.Value.BannedUntil > AppModel.ServerTime.UtcNow);
            if (bannedCount != _savedBannedInfo.Count ||
                _savedBanInfoTab != currentTab)
            {
                SaveBanInfo(currentTab, roomData.BannedMembers);
                foreach (var messageContext in _messageLists[(int)currentTab])
                {
                    messageContext.IsBanned.Set(_savedBannedInfo.Contains(messageContext.AuthorId.Value));
                }

            }
        }
	}
}
