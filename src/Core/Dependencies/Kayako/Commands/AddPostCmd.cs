/*
 * Adds a reply post to a support ticket for a user on a worker thread. When a file name is given,
 * the file is uploaded and attached to the new post. The post is then handed to the support model
 * for that ticket. A failed attachment still keeps the post, just without attachments.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Kayako;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using KayakoRestApi.Core.Tickets;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class AddPostCmd : BaseKayakoCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ISupport _support;
        private readonly int _ticketId;
        private readonly string _message;
        private readonly int _userId;
        private readonly string _filename;

        public AddPostCmd(ISupport support, int ticketId, string message, int userId, string filename = null) : base("AddPost")
        {
            _support = support;
            _ticketId = ticketId;
            _message = message;
            _userId = userId;
            _filename = filename;
        }

        protected override void Action()
        {
            // A null reply means the post was not created. It is logged, and nothing is dispatched
            // to the support model.
            TicketPost post = _support.Client.Ticket.AddPost(_ticketId, _userId, _message);
            if (post == null)
            {
                Log.Error("Error at adding new post");
                return;
            }

            if (!string.IsNullOrEmpty(_filename))
            {
                // The attachment is uploaded against the id of the post just created, so it has to
                // come after AddPost.
                TicketAttachment attachment = AddAttachment(post.Id);
                if (attachment != null)
                {
                    // The returned post is changed locally so the model shows the attachment
                    // without reloading.
                    post.Attachments = new System.Collections.Generic.List<TicketAttachment> { attachment };
                    post.HasAttachments = true;
                }
            }

            // The ticket's posts are changed on the main thread, since Action runs on a pool thread.
            AppModel.MainThread.DispatchOrEnqueue("Kayako.AddPost", () => _support.UpdateTicketPosts(_ticketId, post));
        }

        /// <summary>
        /// Returns null when the file is missing. Read or upload exceptions are logged as warnings
        /// and also give null. The file is sent as base64 under its bare file name, without
        /// directories.
        /// </summary>
        private TicketAttachment AddAttachment(int postId)
        {
            try
            {
                if (!System.IO.File.Exists(_filename))
                {
                    return null;
                }

                string fileName = System.IO.Path.GetFileName(_filename);
                byte[] bytes = System.IO.File.ReadAllBytes(_filename);
                return _support.Client.Attachment.AddAttachment(_ticketId, postId, _userId, fileName, Convert.ToBase64String(bytes));
            }
            catch (Exception ex)
            {
                Log.Warn(ex);
            }

            return null;
        }
    }
}
