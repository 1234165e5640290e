/*
 * Base repository that keeps an index of one-to-one dialogs, keyed by the other user's id, while
 * subclasses store the messages themselves. Add and Remove first bring the dialog index up to
 * date, then call the abstract OnAdd and OnRemove. Lookup, counting and request-tracking members
 * are abstract, and the setter hooks do nothing unless overridden.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Messages
{
    public abstract class MessagesRepository : IMessagesRepository
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<long, MessageDialog> _dialogs;
        protected readonly UserMessageData MessageData;
        protected readonly IMessageTraits Traits;

        protected MessagesRepository(User user)
        {
            _dialogs = new Dictionary<long, MessageDialog>();
            MessageData = user.GameData.MessageData.MustBeUpdatable();
            Traits = new ElvesUnityMessageTraits();
        }

        public abstract long? LastKnownMessageId { get; }

        public void Add(Message message, bool updateCounters)
        {
            TryAddDialog(message);

            OnAdd(message, updateCounters);
        }

        /// <summary>
        /// TryRemoveDialog runs before OnRemove because it finds the message through GetMessage,
        /// which must still see it; the return value comes from OnRemove alone.
        /// </summary>
        public bool Remove(long messageId)
        {
            TryRemoveDialog(messageId);

            return OnRemove(messageId);
        }

        protected abstract void OnAdd(Message message, bool updateCounters);
        protected abstract bool OnRemove(long messageId);

        public abstract void Update(List<GroupCounter> counters, List<Message> messages);

        public abstract Message GetMessage(long id);

        public abstract IEnumerable<Message> Messages { get; }

        /// <summary>
        /// Messages outside a dialog are ignored; otherwise the message joins its dialog, whose
        /// counters and order are then refreshed.
        /// </summary>
        protected void TryAddDialog(Message message)
        {
            var dialog = GetDialog(message);
            if (dialog == null)
            {
                return;
            }
            dialog.Messages.Add(message);
            dialog.UpdateCounters();
            dialog.SortMessages();
        }

        /// <summary>
        /// An unknown id is logged and skipped. A dialog left empty is dropped from the index;
        /// otherwise its counters and order are refreshed.
        /// </summary>
        private void TryRemoveDialog(long messageId)
        {
            var message = GetMessage(messageId);
            if (message == null)
            {
                Log.ErrorFormat("TryRemoveDialog: message not found\n{0}", messageId);
                return;
            }

            var dialog = GetDialog(message);
            if (dialog == null)
            {
                return;
            }

            dialog.Messages.Remove(message);
            if (dialog.Messages.Count == 0)
            {
                _dialogs.Remove(dialog.UserId);
            }
            else
            {
                dialog.UpdateCounters();
                dialog.SortMessages();
            }
        }

        protected void ClearDialogs()
        {
            _dialogs.Clear();
        }

        /// <summary>
        /// Only messages with group id 0 and both sender and recipient set belong to a dialog,
        /// keyed by whichever side is not the current user, and a missing dialog is created on
        /// demand. For example, with current user 10, a message from 10 to 42 maps to dialog 42,
        /// while a message between 42 and 43 maps to none.
        /// </summary>
        private MessageDialog GetDialog(Message message)
        {
            if (Traits.GetGroupId(message) != 0)
            {
                return null;
            }

            if (!message.Body.UserIdFrom.HasValue || !message.Body.UserIdTo.HasValue)
            {
                return null;
            }

            long userId = -1;
            if (AppModel.UserId == message.Body.UserIdFrom.Value)
            {
                userId = message.Body.UserIdTo.Value;
            }
            else if(AppModel.UserId == message.Body.UserIdTo.Value)
            {
                userId = message.Body.UserIdFrom.Value;
            }

            if(userId == -1)
            {
                return null;
            }

            var dialog = GetDialog(userId);
            if (dialog == null)
            {
                _dialogs.Add(userId, dialog = new MessageDialog(userId));
            }

            return dialog;
        }

        public IEnumerable<MessageDialog> Dialogs
        {
            get { return _dialogs.Values; }
        }

        /// <summary>
        /// Returns null when no dialog exists for the id; unlike the message overload, it never
        /// creates one.
        /// </summary>
        public MessageDialog GetDialog(long usedId)
        {
            MessageDialog dialog;
            _dialogs.TryGetValue(usedId, out dialog);
            return dialog;
        }

        /// <summary>
        /// Concatenates the per-type reports in the order the types are given.
        /// </summary>
        public IEnumerable<Message> GetReports(params AdviserTypeId[] adviserTypes)
        {
            return adviserTypes.SelectMany(GetReports);
        }

        public abstract IEnumerable<Message> GetReports(AdviserTypeId adviserType);

        public abstract int GetReportsCount(AdviserTypeId adviserType);

        public abstract int GetUnreadDialogsCount();

        public abstract int GetUnreadReportsCount(AdviserTypeId adviserType);

        public abstract int GetUnreadReportsCount(params AdviserTypeId[] adviserTypes);

        /// <summary>
        /// Set and the hooks below do nothing in this class; only an override gives them any
        /// effect.
        /// </summary>
        public virtual void Set(IEnumerable<Message> messages)
        {
        }

        public virtual void MarkAsRead(Message message)
        {
        }

        public abstract bool IsConversationsRequested();

        public abstract bool IsConversationRequested(long userId);

        public abstract bool IsReportsRequested(AdviserTypeId adviserTypeId);

        public virtual void SetConversationsRequested()
        {
        }

        public virtual void SetConversationRequested(long userId)
        {
        }

        public virtual void SetReportsRequested(AdviserTypeId adviserType)
        {
        }
    }
}
