// Stand-in for the Kayako client's ticket calls (KayakoClient.Ticket).
using System;
using System.Collections.Generic;
using KayakoRestApi.Core.Tickets;

namespace KayakoRestApi.Controllers
{
    /// <summary>
    /// Keeps tickets and posts in the shared in-memory KayakoStore, under its lock and numbered
    /// from its counters, instead of sending each call to a Kayako server's REST API as the
    /// library's controller does.
    /// </summary>
    public class TicketController
    {
        private readonly KayakoStore _store;

        internal TicketController(KayakoStore store)
        {
            _store = store;
        }

        /// <summary>The user's tickets in the department, each with its last post but no post list.</summary>
        public List<Ticket> GetTickets(int userId, int departmentId)
        {
            lock (_store.Lock)
            {
                return _store.Tickets.FindAll(t => t.UserId == userId && t.DepartmentId == departmentId).ConvertAll(t => t.Copy());
            }
        }

        /// <summary>Opens a ticket whose first post is the message.</summary>
        public Ticket CreateTicket(int departmentId, string subject, string message, int userId, int typeId, int? subtypeId,
            int? serverId, string lang, Dictionary<string, string> metadata, string breadcrumbs)
        {
            lock (_store.Lock)
            {
                var ticket = new Ticket
                {
                    Id = ++_store.LastTicketId,
                    Subject = subject,
                    TypeId = typeId,
                    UserId = userId,
                    DepartmentId = departmentId,
                    Metadata = metadata,
                    Breadcrumbs = breadcrumbs,
                    Posts = new List<TicketPost>()
                };
                _store.Tickets.Add(ticket);
                Append(ticket, new TicketPost { Contents = message });
                return ticket.Copy();
            }
        }

        public TicketPost AddPost(int ticketId, int userId, string message)
        {
            lock (_store.Lock)
            {
                return Append(Owned(ticketId, userId), new TicketPost { Contents = message }).Copy();
            }
        }

        /// <summary>Records the rating as a survey comment post on the ticket.</summary>
        public TicketPost RateTicket(int ticketId, int userId, int rating, string comment)
        {
            lock (_store.Lock)
            {
                var post = new TicketPost { Contents = comment, IsSurveyComment = true, Rating = rating, RateTicketId = ticketId };
                return Append(Owned(ticketId, userId), post).Copy();
            }
        }

        /// <summary>The ticket's posts after knownPostId, or all of them when it is null.</summary>
        public List<TicketPost> GetTicketPosts(int ticketId, int userId, int? knownPostId)
        {
            lock (_store.Lock)
            {
                return Owned(ticketId, userId).Posts.FindAll(p => knownPostId == null || p.Id > knownPostId).ConvertAll(p => p.Copy());
            }
        }

        private Ticket Owned(int ticketId, int userId)
        {
            var ticket = _store.FindTicket(ticketId);
            if (ticket.UserId != userId)
            {
                throw new InvalidOperationException("Ticket " + ticketId + " is not the user's");
            }
            return ticket;
        }

        private TicketPost Append(Ticket ticket, TicketPost post)
        {
            post.Id = ++_store.LastPostId;
            post.TicketId = ticket.Id;
            post.DateTime = DateTime.UtcNow;
            ticket.Posts.Add(post);
            ticket.LastPost = post;
            return post;
        }
    }
}
