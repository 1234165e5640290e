/*
 * Fetches the posts of one ticket for a user on a worker thread. A known post id can optionally be
 * sent with the request. The resulting list goes to the support model for that ticket.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Kayako;
using KayakoRestApi.Core.Tickets;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class LoadPostsCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly int _ticketId;
        private readonly int _userId;
        /// <summary>
        /// Null when the caller has no known post, which is the constructor's default.
        /// </summary>
        private readonly int? _knownPostId;

        public LoadPostsCmd(ISupport support, int ticketId, int userId, int? knownPostId = null) : base("GetPosts")
        {
            _support = support;
            _ticketId = ticketId;
            _userId = userId;
            _knownPostId = knownPostId;
        }

        /// <summary>
        /// knownPostId is sent as given, null included. The list is handed to UpdateTicketPosts
        /// on the main thread.
        /// </summary>
        protected override void Action()
        {
            // The request runs on the pool thread; only the model update is moved to the main
            // thread.
            System.Collections.Generic.List<TicketPost> tickets = _support.Client.Ticket.GetTicketPosts(_ticketId, _userId, _knownPostId);
            AppModel.MainThread.DispatchOrEnqueue("Kayako.LoadPosts", () => _support.UpdateTicketPosts(_ticketId, tickets));
        }
    }
}
