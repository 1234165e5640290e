using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// The private messages exchanged with one player, oldest first. UnreadCount is brought up to
    /// date by UpdateCounters.
    /// </summary>
    public class MessageDialog
    {
        public MessageDialog(long userId)
        {
            UserId = userId;
            Messages = new List<Message>();
        }

        /// <summary>
        /// The other player.
        /// </summary>
        public long UserId { get; private set; }

        public List<Message> Messages { get; private set; }

        public int UnreadCount { get; private set; }

        public void UpdateCounters()
        {
            UnreadCount = Messages.Count(m => !m.Header.IsRead);
        }

        /// <summary>
        /// Orders by time, and by id among messages of the same time.
        /// </summary>
        public void SortMessages()
        {
            Messages.Sort((a, b) =>
            {
                var byTime = a.Body.Time.CompareTo(b.Body.Time);
                return byTime != 0 ? byTime : a.Header.Id.CompareTo(b.Header.Id);
            });
        }
    }
}
