// Stand-in for the Kayako client's ticket (KayakoRestApi.Core.Tickets.Ticket).
using System.Collections.Generic;

namespace KayakoRestApi.Core.Tickets
{
    public class Ticket
    {
        public int Id;
        public string Subject;
        public int TypeId;
        public bool IsClosed;
        public bool NeedRate;
        public TicketPost LastPost;

        // Kept by the game: the posts loaded so far, the newest of them and whether it was read.
        public List<TicketPost> Posts;
        public int? KnownPostId;
        public bool IsRead;

        internal int UserId;
        internal int DepartmentId;
        internal Dictionary<string, string> Metadata;
        internal string Breadcrumbs;

        /// <summary>A copy as a reply carries it: the last post, no post list.</summary>
        internal Ticket Copy()
        {
            var copy = (Ticket) MemberwiseClone();
            copy.LastPost = LastPost == null ? null : LastPost.Copy();
            copy.Posts = null;
            return copy;
        }
    }
}
