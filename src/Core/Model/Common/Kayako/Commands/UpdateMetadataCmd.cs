/*
 * Captures a metadata dictionary, a breadcrumbs string, a user id and a ticket id, and sends them
 * through the support client's user API when the command's Action runs.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Common.Kayako.Commands
{
    public class UpdateMetadataCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;

        private readonly Dictionary<string, string> _metadata;

        private readonly string _breadcrumbs;

        private readonly int _userId;

        private readonly int _ticketId;

        public UpdateMetadataCmd(ISupport support, Dictionary<string, string> metadata, string breadcrumbs, int userId, int ticketId)
            : base("UpdateMetadata")
        {
            _support = support;
            _metadata = metadata;
            _breadcrumbs = breadcrumbs;
            _userId = userId;
            _ticketId = ticketId;
        }

        protected override void Action()
        {
            // The ticket id is passed before the user id, which is the reverse of the
            // constructor's parameter order.
            _support.Client.User.UpdateMetadata(_ticketId, _userId, _metadata, _breadcrumbs);
        }
    }
}
