// Stand-in for the Kayako client's user calls (KayakoClient.User).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using KayakoRestApi.Core.Tickets.Extension;
using KayakoRestApi.Core.Users;

namespace KayakoRestApi.Controllers
{
    public class UserController
    {
        private static readonly Regex GuidField = new Regex("\"guid\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
        private readonly KayakoStore _store;

        internal UserController(KayakoStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Returns the user registered for the device guid in the JSON request, registering a new
        /// one (next id, the desk's ticket categories) the first time.
        /// </summary>
        public UserData GetUser(string request)
        {
            Match match = GuidField.Match(request ?? string.Empty);
            string guid = match.Success ? match.Groups[1].Value : request ?? string.Empty;
            lock (_store.Lock)
            {
                UserData user;
                if (!_store.UsersByGuid.TryGetValue(guid, out user))
                {
                    user = new UserData { UserId = ++_store.LastUserId, TicketCategories = Desk.Read().TicketCategories };
                    _store.UsersByGuid.Add(guid, user);
                }
                return new UserData { UserId = user.UserId, DepartmentId = user.DepartmentId, TicketCategories = new List<TicketCategory>(user.TicketCategories) };
            }
        }

        /// <summary>Keeps the metadata and breadcrumbs on the user's ticket.</summary>
        public void UpdateMetadata(int ticketId, int userId, Dictionary<string, string> metadata, string breadcrumbs)
        {
            lock (_store.Lock)
            {
                var ticket = _store.FindTicket(ticketId);
                if (ticket.UserId != userId)
                {
                    throw new InvalidOperationException("Ticket " + ticketId + " is not the user's");
                }
                ticket.Metadata = metadata;
                ticket.Breadcrumbs = breadcrumbs;
            }
        }
    }
}
