/*
 * Sends a user's rating and comment for a ticket on a worker thread. When the service returns a
 * post, the ticket is refreshed and the post is added to the ticket's posts. Errors are logged
 * through OnError.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Kayako;
using Assets.Core.Model.Network.GameServer.Dto;
using KayakoRestApi.Core.Tickets;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class RateTicketCmd : BaseKayakoCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ISupport _support;
        private readonly int _ticketId;
        private readonly int _userId;
        /// <summary>
        /// Passed to the client unchanged; no range is checked here.
        /// </summary>
        private readonly int _rating;
        private readonly string _comment;

        /// <summary>
        /// A null or empty comment is replaced with "-" before being sent.
        /// </summary>
        public RateTicketCmd(ISupport support, int ticketId, int userId, int rating, string comment = null) : base("RateTicket")
        {
            _support = support;
            _ticketId = ticketId;
            _userId = userId;
            _rating = rating;
            // kayako hack, need for old users
            _comment = !string.IsNullOrEmpty(comment) ? comment : "-";
        }

        protected override void Action()
        {
            // The reply is the post created by the rating.
            TicketPost res = _support.Client.Ticket.RateTicket(_ticketId, _userId, _rating, _comment);
            // A null reply changes nothing locally. Otherwise the ticket is refreshed and the
            // returned post goes to UpdateTicketPosts, both on the main thread.
            if (res != null)
            {
                AppModel.MainThread.DispatchOrEnqueue("Kayako.RateTicket", () =>
                {
                    _support.UpdateTicket(_ticketId);
                    _support.UpdateTicketPosts(_ticketId, res);
                });
            }
        }

        /// <summary>
        /// Called by the base class after FaultDto is set, so dto.Exception holds the thrown
        /// exception.
        /// </summary>
        protected override void OnError(FaultDto dto)
        {
            Log.Error("Kayako, rate ticket error", dto.Exception);
        }
    }
}
