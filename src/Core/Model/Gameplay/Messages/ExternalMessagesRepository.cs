/*
 * Keeps the client's copy of server-held messages together with per-group counters, keyed by the
 * group id that Traits gives each message. Fetched batches come in through Set, which censors each
 * new message's text and hands it to the inherited Add with counting turned off. OnAdd's
 * updateCounters flag decides whether a group's totals move, and Update overwrites counters with
 * the server's. Removing a message and marking one read only ever lower counters, never below
 * zero. Separate flags record which conversation lists, conversations and report groups were
 * already fetched.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Messages
{
    /// <summary>
    /// Messages are kept on the server and fetched by group or conversation when first needed;
    /// this repository holds what was fetched or arrived since. Totals and unread counts come
    /// from the server's group counters, corrected by what the client changes locally.
    /// </summary>
    public class ExternalMessagesRepository : MessagesRepository
    {
        /// <summary>
        /// Held messages in insertion order. Every lookup by id and the newest-id query scan this
        /// whole list.
        /// </summary>
        private readonly List<Message> _messages = new List<Message>();
        /// <summary>
        /// Counters by group id. GetCounter creates a missing group at zero, and Update overwrites
        /// entries with the server's.
        /// </summary>
        private readonly Dictionary<int, GroupCounter> _counters = new Dictionary<int, GroupCounter>();
        /// <summary>
        /// These request flags are only ever set in this class and never cleared, so a conversation
        /// or report group is marked as fetched for the repository's lifetime.
        /// </summary>
        private readonly HashSet<long> _requestedConversations = new HashSet<long>();
        private readonly HashSet<AdviserTypeId> _requestedReports = new HashSet<AdviserTypeId>();
        private bool _conversationsRequested;

        public ExternalMessagesRepository(User user)
            : base(user)
        {
        }

        /// <summary>
        /// The newest message id held, so the server sends only newer ones; null when none is held.
        /// </summary>
        public override long? LastKnownMessageId
        {
            // The guard is needed because Max throws on an empty sequence. For example, held ids
            // 5, 12 and 9 give 12.
            get { return _messages.Count == 0 ? (long?)null : _messages.Max(m => m.Header.Id); }
        }

        public override IEnumerable<Message> Messages
        {
            get { return _messages; }
        }

        protected override void OnAdd(Message message, bool updateCounters)
        {
            _messages.Add(message);
            // Without counting, the message is only stored, because its group's server counter
            // already includes it.
            if (!updateCounters)
                return;
            // For example, an unread message joining a group at Count 3 and UnreadCount 1 leaves
            // it at 4 and 2.
            var counter = GetCounter(Traits.GetGroupId(message));
            counter.Count++;
            if (!message.Header.IsRead)
                counter.UnreadCount++;
        }

        protected override bool OnRemove(long messageId)
        {
            var message = GetMessage(messageId);
            if (message == null)
                return false;
            _messages.Remove(message);
            var counter = GetCounter(Traits.GetGroupId(message));
            // The floors keep counts from going negative when the counter was created locally at
            // zero or the server's figure was already lower.
            if (counter.Count > 0)
                counter.Count--;
            // Only an unread message lowers the unread count; a read one leaves it unchanged.
            if (!message.Header.IsRead && counter.UnreadCount > 0)
                counter.UnreadCount--;
            return true;
        }

        /// <summary>
        /// The server's counters replace the local ones group by group.
        /// </summary>
        public override void Update(List<GroupCounter> counters, List<Message> messages)
        {
            // A null list leaves every counter as it was; groups missing from a non-null list also
            // keep their local values.
            if (counters == null)
                return;
            foreach (var counter in counters)
                _counters[counter.GroupId] = counter;
        }

        /// <summary>
        /// Takes fetched messages that are not held yet; they are already in the server's counters.
        /// </summary>
        public override void Set(IEnumerable<Message> messages)
        {
            // Ids already held are skipped, so refetching a conversation doesn't duplicate
            // messages.
            foreach (var message in messages.Where(m => GetMessage(m.Header.Id) == null))
            {
                // The text is filtered before storing, so the held message and every later reader
                // see the censored body.
                message.Body.Text = ProfanityManager.Censor(message.Body.Text);
                Add(message, false);
            }
        }

        public override void MarkAsRead(Message message)
        {
            // Only the group's unread count changes here; the message header is left as it is.
            var counter = GetCounter(Traits.GetGroupId(message));
            if (counter.UnreadCount > 0)
                counter.UnreadCount--;
        }

        public override Message GetMessage(long id)
        {
            return _messages.Find(m => m.Header.Id == id);
        }

        public override IEnumerable<Message> GetReports(AdviserTypeId adviserType)
        {
            // The group id is compared with the adviser type's integer value, and results are
            // ordered newest first by body time.
            return _messages.Where(m => Traits.GetGroupId(m) == (int)adviserType).OrderByDescending(m => m.Body.Time);
        }

        public override int GetReportsCount(AdviserTypeId adviserType)
        {
            // Counts come from the counters rather than the held list, so they include reports
            // that were never fetched.
            return GetCounter((int)adviserType).Count;
        }

        public override int GetUnreadDialogsCount()
        {
            // Counts dialogs with at least one unread message, not the unread messages themselves.
            return Dialogs.Count(dialog => dialog.UnreadCount > 0);
        }

        public override int GetUnreadReportsCount(AdviserTypeId adviserType)
        {
            return GetCounter((int)adviserType).UnreadCount;
        }

        public override int GetUnreadReportsCount(params AdviserTypeId[] adviserTypes)
        {
            // Sums the per-type unread counters; an empty argument list gives 0.
            return adviserTypes.Sum(adviserType => GetUnreadReportsCount(adviserType));
        }

        public override bool IsConversationsRequested()
        {
            return _conversationsRequested;
        }

        public override bool IsConversationRequested(long userId)
        {
            return _requestedConversations.Contains(userId);
        }

        public override bool IsReportsRequested(AdviserTypeId adviserTypeId)
        {
            return _requestedReports.Contains(adviserTypeId);
        }

        public override void SetConversationsRequested()
        {
            _conversationsRequested = true;
        }

        public override void SetConversationRequested(long userId)
        {
            _requestedConversations.Add(userId);
        }

        public override void SetReportsRequested(AdviserTypeId adviserType)
        {
            _requestedReports.Add(adviserType);
        }

        /// <summary>
        /// An unknown group gets a zero counter inserted, so callers can increment or read it
        /// without a null check.
        /// </summary>
        private GroupCounter GetCounter(int groupId)
        {
            GroupCounter counter;
            if (!_counters.TryGetValue(groupId, out counter))
            {
                counter = new GroupCounter { GroupId = groupId };
                _counters.Add(groupId, counter);
            }
            return counter;
        }
    }
}
