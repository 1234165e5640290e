/*
 * Applies changes to the user's messages: adding, removing and marking messages read, editing the
 * black list, and marking global messages read. Each change goes to the repository and records the
 * affected ids in the base class's pending sets. The Purge methods hand those sets out and the
 * UndoPurge methods put ids back. The Apply methods replay the pending sets onto the repository
 * and the global message data. Changes are announced by queueing OnMessagesAdded,
 * OnMessagesChanged or OnBlackListChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Messages
{
    public class MessageWrapper : MessageWrapperReadonly
    {
        public MessageWrapper(User user)
            : base(user)
        {
        }

        /// <summary>
        /// Hides the base property so this class sees the same repository object as the concrete
        /// MessagesRepository, which exposes Add, Remove and MarkAsRead.
        /// </summary>
        public new MessagesRepository Repository
        {
            get { return MessagesRepository; }
        }

        /// <summary>
        /// Adds ids back into the pending read set, so the next PurgeReadMessages returns them
        /// again; the set ignores duplicates.
        /// </summary>
        public void UndoPurgeReadMessages(IEnumerable<long> readMessages)
        {
            foreach (var id in readMessages)
            {
                ReadMessageIds.Add(id);
            }
        }

        public void UndoPurgeRemovedMessages(IEnumerable<long> removedMessages)
        {
            foreach (var id in removedMessages)
            {
                RemovedMessageIds.Add(id);
            }
        }

        public void UndoPurgeReadGlobalMessages(IEnumerable<int> readGlobalMessages)
        {
            foreach (var id in readGlobalMessages)
            {
                ReadGlobalMessagesIds.Add(id);
            }
        }

        /// <summary>
        /// Censors the body text, then stamps the header with the next local id, the current
        /// revision and an unread flag before storing the message with dialog counters updated. For
        /// example, with NextMesssageId at 41 the message gets id 41 and the counter becomes 42
        /// after the add.
        /// </summary>
        public void AddMessage(Message message)
        {
            message.Body.Text = ProfanityManager.Censor(message.Body.Text);

            message.Header.Id = Data.NextMesssageId;
            message.Header.Revision = UserReadGuard.Current.Revision;
            message.Header.IsRead = false;

            Repository.Add(message, true);

            Data.NextMesssageId++;

            OnMessagesAdded.Enqueue();
            OnMessagesChanged.Enqueue();
        }

        public void RemoveMessage(long messageId)
        {
            if (RemoveMessageImpl(messageId))
            {
                OnMessagesChanged.Enqueue();
            }
        }

        /// <summary>
        /// Duplicates are not added, but OnBlackListChanged is queued even when the id was already
        /// listed.
        /// </summary>
        public void AddToBlackList(long userId)
        {
            if (!Data.BlackList.Contains(userId))
            {
                Data.BlackList.Add(userId);
            }

            OnBlackListChanged.Enqueue();
        }

        public void RemoveFromBlackList(long userId)
        {
            Data.BlackList.Remove(userId);

            OnBlackListChanged.Enqueue();
        }

        public void RemoveDialog(long withUserId)
        {
            var dialog = Repository.GetDialog(withUserId);
            if (dialog == null)
            {
                return;
            }
            // Ids are copied into a list first because each removal also takes the message out of
            // dialog.Messages, which is the collection that would otherwise be enumerated.
            var messages = dialog.Messages.Select(m => m.Header.Id).ToList();
            foreach (var messaegId in messages)
            {
                RemoveMessageImpl(messaegId);
            }

            OnMessagesChanged.Enqueue();
        }

        /// <summary>
        /// Records the id in the pending removed set only when the repository reports a successful
        /// removal.
        /// </summary>
        private bool RemoveMessageImpl(long messageId)
        {
            if (!Repository.Remove(messageId))
            {
                return false;
            }

            RemovedMessageIds.Add(messageId);
            return true;
        }

        /// <summary>
        /// The unread entry is always dropped, but OnMessagesChanged is queued only when the id is
        /// new to the pending set.
        /// </summary>
        public void MarkGlobalMessageAsRead(int globalMessagesId)
        {
            var added = ReadGlobalMessagesIds.Add(globalMessagesId);

            if (GameData.GlobalMessagesData != null)
            {
                GameData.GlobalMessagesData.UnreadMessageIds.Remove(globalMessagesId);
            }

            if (added)
            {
                OnMessagesChanged.Enqueue();
            }
        }

        public void MarkMessageAsRead(long messageId)
        {
            var message = Repository.GetMessage(messageId);
            MarkMessageAsRead(message, false);
        }

        public void MarkMessagesAsRead(IList<long> messageIds)
        {
            var messages = Repository.Messages.Where(m => messageIds.Contains(m.Header.Id)).ToList();
            foreach (var message in messages)
            {
                MarkMessageAsRead(message, false);
            }
        }

        private void MarkMessageAsRead(Message message, bool force)
        {
            if (message == null)
            {
                return;
            }

            if (MarkMessageAsReadImpl(message, force))
            {
                // Finds the owning dialog by scanning all dialogs, so its counters reflect the new
                // read state.
                var dlg = Repository.Dialogs.FirstOrDefault(d => d.Messages.Contains(message));
                if (dlg != null)
                {
                    dlg.UpdateCounters();
                }

                OnMessagesChanged.Enqueue();
            }
        }

        public void MarkDialogAsRead(long withUserId)
        {
            var dialog = Repository.GetDialog(withUserId);
            if (dialog == null)
            {
                return;
            }

            // The call comes before || so it runs for every message; with current first, the first
            // change would short-circuit the rest. For example, three unread messages give true
            // and all three are marked.
            var changed = dialog.Messages.Aggregate(false,
                                                    (current, message) =>
                                                    MarkMessageAsReadImpl(message, false) || current);

            if (changed)
            {
                dialog.UpdateCounters();

                OnMessagesChanged.Enqueue();
            }
        }

        /// <summary>
        /// Returns false with no side effects for an already-read message unless force is set;
        /// otherwise sets the flag, adds the id to the pending set and tells the repository.
        /// </summary>
        private bool MarkMessageAsReadImpl(Message message, bool force)
        {
            if (!force && message.Header.IsRead)
            {
                return false;
            }

            message.Header.IsRead = true;

            ReadMessageIds.Add(message.Header.Id);
            Repository.MarkAsRead(message);
            return true;
        }

        /// <summary>
        /// Replays pending read ids with force, so each message still found is marked again in the
        /// repository and its dialog counters refresh; ids with no message are skipped.
        /// </summary>
        public void ApplyReadMessages()
        {
            foreach (var id in ReadMessageIds)
            {
                var message = Repository.GetMessage(id);
                MarkMessageAsRead(message, true);
            }
        }

        public void ApplyDeletedMessages()
        {
            // With external storage enabled, pending removals are not replayed locally.
            if (AppModel.Settings.Features.Messages.ExternalStorageEnabled)
            {
                return;
            }

            foreach (var id in RemovedMessageIds)
            {
                RemoveMessageImpl(id);
            }
        }

        /// <summary>
        /// For a global message whose id is already pending, the Add inside MarkGlobalMessageAsRead
        /// returns false, so only the unread entry is removed and no event is queued.
        /// </summary>
        public void ApplyReadGlobalMessages()
        {
            foreach (var gMessage in GlobalMessages)
            {
                if (ReadGlobalMessagesIds.Contains(gMessage.Id))
                {
                    MarkGlobalMessageAsRead(gMessage.Id);
                }
            }
        }

        public void SetGlobalMessages(List<GlobalMessage> gMessages)
        {
            GlobalMessages = gMessages;
        }
    }
}
