/*
 * Keeps one room's message list. Ordinary messages are appended in bulk, cut at the latest
 * clear-room marker and capped at a fixed count, while administrative messages are filtered by the
 * user's chat settings and merged in by time. The constructor asks AppModel.Chat once whether the
 * room is a radio room, and that flag picks which half of UserChatSettings the filter reads.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Chat.Data;

namespace Assets.Core.Model.Gameplay.Chat {
    public class ChatRoom {
        public string RoomId { get; private set; }
        public List<ChatMessage> Messages { get; private set; }
    
        private readonly bool _isRadioRoom;
        private readonly int _maxMessages;
   
        public ChatRoom(string roomId, int maxMessages, List<ChatMessage> messages = null) {
            RoomId = roomId;
            Messages = new List<ChatMessage>();
            _isRadioRoom = AppModel.Chat.IsRadioRoom(RoomId);
            _maxMessages = maxMessages;
            // The list and the cap are set first because AddMessages appends to one and trims
            // against the other; a null initial list leaves the room empty.
            AddMessages(messages);       
        }

        public void AddMessages(IEnumerable<ChatMessage> messages) {
            if (messages == null) return;

            Messages.AddRange(messages);

            // Only the last ClearRoom marker in the list counts: every non-administrative message
            // with an Id up to and including its Id is dropped, and the marker goes too unless it
            // is administrative.
            var clearRoomMessage = Messages.FindLast(m => m.ClearRoom);
            if (clearRoomMessage != null) {
                Messages.RemoveAll(m => m.Id <= clearRoomMessage.Id && m.AdministrativeMessage == null);
            }    

            // Removes the oldest entries from the front: with a cap of 50 and 53 messages, the
            // first 3 go.
            var needToRemove = Messages.Count - _maxMessages;
            if (needToRemove > 0) {
	        Messages.RemoveRange(0, needToRemove);
            }
        }

        /// <summary>
        /// Each message needs a non-null AdministrativeMessage, since its Type is read. An empty
        /// room takes the shown messages in the given order, without sorting.
        /// </summary>
        public void AddAdminMessages(List<ChatMessage> adminMessages, UserChatSettings settings, bool markAsUnread) {
            if (Messages.Count > 0) {
                AddApplySort(adminMessages, settings, markAsUnread);
            } else {
                foreach (var msg in adminMessages) {
                    if (!IsShow(msg.AdministrativeMessage.Type, settings)) {
                        continue;
                    }

                    if (markAsUnread) {
                        msg.IsRead = false;
                    }

                    Messages.Add(msg);
                }
            }
            AppModel.Chat.OnUnreadUpdated.Enqueue();
        }

        /// <summary>
        /// Only called on a non-empty list; on an empty one the insert index below would be -1.
        /// </summary>
        private void AddApplySort(List<ChatMessage> updateMessages, UserChatSettings settings, bool markAsUnread) {
            for (int i = updateMessages.Count - 1; i >= 0; i--) {
                var newMessage = updateMessages[i];

                if (!IsShow(newMessage.AdministrativeMessage.Type, settings)) {
                    continue;
                }

                var stop = Messages.Count - 1;
                var addToEnd = true;
                // Finds the last message whose Time is not later than the new one: with times [10,
                // 20, 30] and a new 25, it stops at index 1 and inserts at 2. If every message is
                // later, stop ends at 0 with addToEnd still true, so the message is inserted at
                // the front.
                for (int ii = stop; ii >= 0; ii--) {
                    var oldMessage = Messages[ii];

                    stop = ii;
                    if (newMessage.Time >= oldMessage.Time) {
                        addToEnd = false;
                        break;
                    }
                }

                if (markAsUnread) {
                    newMessage.IsRead = false;
                }
                Messages.Insert(stop + (addToEnd ? 0 : 1), newMessage);
            }
        }

        private bool IsShow(AdministrativeChatMessageType type, UserChatSettings settings) {
            if (settings == null) {
                return true;
            }

            switch (type) {
                case AdministrativeChatMessageType.EnemyRequestAccepted:
                case AdministrativeChatMessageType.WarRequestAccepted:
                case AdministrativeChatMessageType.WarRequestDeclined:
                case AdministrativeChatMessageType.WarCanceled:
                    return _isRadioRoom ? settings.RadioDiplomaticRelations : settings.AllianceDiplomaticRelations;
                case AdministrativeChatMessageType.TowerOccuppied:
                case AdministrativeChatMessageType.TowerUpgraded:
                case AdministrativeChatMessageType.AllianceTournamentFlagReturned:
                case AdministrativeChatMessageType.AllianceTournamentEffectApplied:
                    return _isRadioRoom ? settings.RadioTowerActions : settings.AllianceTowerActions;
                case AdministrativeChatMessageType.AllianceAchivementReceived:
                    return _isRadioRoom ? settings.RadioAchievements : settings.AllianceAchievements;
                case AdministrativeChatMessageType.ResourceMinesAdded:
                case AdministrativeChatMessageType.ArtifactMinesAdded:
                    return _isRadioRoom ? settings.RadioMinesAdded : settings.AllianceMinesAdded;
                case AdministrativeChatMessageType.TowersAdded:
                    return _isRadioRoom ? settings.RadioTowersAdded : settings.AllianceTowersAdded;
                case AdministrativeChatMessageType.WeeklyRatingUpdated:
                    return _isRadioRoom ? settings.RadioWeeklyRatings : settings.AllianceWeeklyRatings;                   
            }

            // Types not listed above are shown, as is every type when settings is null.
            return true;
        }

        public void Clear() {
            Messages.Clear();
        }
    }
}
