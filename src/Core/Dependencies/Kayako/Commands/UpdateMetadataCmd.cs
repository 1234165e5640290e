/*
 * Sends a user's metadata dictionary and breadcrumbs string for a ticket on a worker thread.
 * Nothing local is changed, and the reply is not read.
 */
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Common.Kayako;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class UpdateMetadataCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly Dictionary<string, string> _metadata;
        private readonly string _breadcrumbs;
        private readonly int _userId;
        private readonly int _ticketId;

        public UpdateMetadataCmd(ISupport support, Dictionary<string, string> metadata, string breadcrumbs, int userId, int ticketId) : base("UpdateMetadata")
        {
            _support = support;
            _metadata = metadata;
            _breadcrumbs = breadcrumbs;
            _userId = userId;
            _ticketId = ticketId;
        }

        protected override void Action()
        {
            // The client takes the ticket id before the user id, which is the reverse of this
            // constructor's order.
            _support.Client.User.UpdateMetadata(_ticketId, _userId, _metadata, _breadcrumbs);
        }
    }
}
