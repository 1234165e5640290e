/*
 * Sends a ticket rating through the support client's ticket API as the command named "RateTicket",
 * then refreshes the cached ticket and its posts on the main thread when a post comes back. Errors
 * that reach OnError are logged together with their exception.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer.Dto;
using KayakoRestApi.Core.Tickets;
using System.Reflection;
using UnityEngine;

namespace Assets.Core.Model.Common.Kayako.Commands
{
    public class RateTicketCmd : BaseKayakoCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISupport _support;

        private readonly int _ticketId;

        private readonly int _userId;

        private readonly int _rating;

        private readonly string _comment;

        public RateTicketCmd(ISupport support, int ticketId, int userId, int rating, string comment = null)
            : base("RateTicket")
        {
            _support = support;
            _ticketId = ticketId;
            _userId = userId;
            _rating = rating;
            // A null or empty comment is replaced with "-", so the rating call always receives a
            // non-empty comment string.
            _comment = !string.IsNullOrEmpty(comment) ? comment : "-";
        }

        protected override void Action()
        {
            TicketPost post = _support.Client.Ticket.RateTicket(_ticketId, _userId, _rating, _comment);
            // The local ticket and its posts are refreshed, on the main thread, only when the rating
            // call returns a post; a null result leaves cached state untouched.
            if (post != null)
            {
                // UpdateTicket runs before UpdateTicketPosts inside the same callback, and the
                // returned post is handed to the second call.
                AppModel.MainThread.DispatchOrEnqueue("Kayako.RateTicket", () =>
                {
                    _support.UpdateTicket(_ticketId);
                    _support.UpdateTicketPosts(_ticketId, post);
                });
            }
        }

        protected override void OnError(FaultDto dto)
        {
            Log.Error("Kayako, rate ticket error", dto.Exception);
        }
    }
}
