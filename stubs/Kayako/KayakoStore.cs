// Stand-in for the Kayako support desk's server side: the users, tickets, posts and attachments
// created through a KayakoClient, held in memory, ids assigned in order from 1.
using System.Collections.Generic;
using KayakoRestApi.Core.Tickets;
using KayakoRestApi.Core.Users;

namespace KayakoRestApi
{
    internal class KayakoStore
    {
        public readonly object Lock = new object();
        public readonly Dictionary<string, UserData> UsersByGuid = new Dictionary<string, UserData>();
        public readonly List<Ticket> Tickets = new List<Ticket>();
        public int LastUserId;
        public int LastTicketId;
        public int LastPostId;
        public int LastAttachmentId;

        /// <summary>The stored ticket with that id, or an exception when the desk has none.</summary>
        public Ticket FindTicket(int ticketId)
        {
            Ticket ticket = Tickets.Find(t => t.Id == ticketId);
            if (ticket == null)
            {
                throw new KeyNotFoundException("No ticket " + ticketId);
            }
            return ticket;
        }
    }
}
