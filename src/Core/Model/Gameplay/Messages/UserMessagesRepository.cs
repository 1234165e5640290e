/*
 * Serves messages from the shared MessageData.Messages list rather than from the arguments it is
 * handed. The constructor censors each body through ProfanityManager and builds dialogs from the
 * list. Update throws away the passed data and rebuilds dialogs from that same list, and adds and
 * removes edit the list directly. Report queries compare a message's group id from
 * Traits.GetGroupId with the numeric value of an AdviserTypeId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Users;
using JetBrains.Annotations;

namespace Assets.Core.Model.Gameplay.Messages
{
    public class UserMessagesRepository : MessagesRepository
    {
        public UserMessagesRepository(User user)
            : base(user)
        {
            foreach (var message in MessageData.Messages)
            {
                // Censoring comes before TryAddDialog so the dialog built here sees the filtered
                // text; the stored message's text is overwritten in place.
                message.Body.Text = ProfanityManager.Censor(message.Body.Text);
                TryAddDialog(message);
            }
        }

        [UsedImplicitly]
        public override long? LastKnownMessageId
        {
            get { return null; }
        }

        public override IEnumerable<Message> Messages
        {
            get { return MessageData.Messages; }
        }

        public override void Update(List<GroupCounter> counters, List<Message> messages)
        {
            // The counters and messages passed in are ignored. Dialogs are cleared first so that
            // TryAddDialog does not stack onto the previous set.
            ClearDialogs();

            foreach (var message in MessageData.Messages)
            {
                TryAddDialog(message);
            }
        }

        protected override void OnAdd(Message message, bool updateCounters)
        {
            MessageData.Messages.Add(message);
        }

        protected override bool OnRemove(long messageId)
        {
            // RemoveAll drops every message carrying that id, duplicates included; the result is
            // false when none matched.
            return MessageData.Messages.RemoveAll(m => m.Header.Id == messageId) > 0;
        }

        public override int GetReportsCount(AdviserTypeId adviserType)
        {
            return MessageData.Messages.Count(message => (int)adviserType == Traits.GetGroupId(message));
        }

        public override int GetUnreadDialogsCount()
        {
            return Dialogs.Count(dialog => dialog.UnreadCount > 0);
        }

        public override int GetUnreadReportsCount(AdviserTypeId adviserType)
        {
            return MessageData.Messages.Count(message => message.Header.IsRead == false && (int)adviserType == Traits.GetGroupId(message));
        }

        public override int GetUnreadReportsCount(params AdviserTypeId[] adviserTypes)
        {
            // Each group id is cast back to AdviserTypeId for Contains; an empty array counts
            // nothing and gives 0.
            return MessageData.Messages.Count(message => message.Header.IsRead == false && adviserTypes.Contains((AdviserTypeId)Traits.GetGroupId(message)));
        }

        public override IEnumerable<Message> GetReports(AdviserTypeId group)
        {
            // Reverse yields matches in reverse list order, so the most recently appended report
            // comes first.
            return MessageData.Messages.Where(message => (int)group == Traits.GetGroupId(message)).Reverse();
        }

        public override Message GetMessage(long id)
        {
            // Find returns the first match, or the type's default when no message has the id.
            return MessageData.Messages.Find(m => m.Header.Id == id);
        }

        public override bool IsConversationsRequested()
        {
            return true;
        }

        public override bool IsConversationRequested(long userId)
        {
            return true;
        }

        public override bool IsReportsRequested(AdviserTypeId adviserTypeId)
        {
            return true;
        }
    }
}
