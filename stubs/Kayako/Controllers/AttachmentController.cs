// Stand-in for the Kayako client's attachment calls (KayakoClient.Attachment).
using System.Collections.Generic;
using KayakoRestApi.Core.Tickets;

namespace KayakoRestApi.Controllers
{
    /// <summary>
    /// Keeps attachments in the shared in-memory KayakoStore, under its lock, instead of sending
    /// them to a Kayako server's REST API as the library's controller does.
    /// </summary>
    public class AttachmentController
    {
        private readonly KayakoStore _store;

        internal AttachmentController(KayakoStore store)
        {
            _store = store;
        }

        /// <summary>Attaches the Base64 contents to the ticket's post.</summary>
        public TicketAttachment AddAttachment(int ticketId, int postId, int userId, string fileName, string contents)
        {
            lock (_store.Lock)
            {
                var post = FindPost(ticketId, postId);
                if (post == null)
                {
                    throw new KeyNotFoundException("No post " + postId + " in ticket " + ticketId);
                }
                var attachment = new TicketAttachment
                {
                    Id = ++_store.LastAttachmentId,
                    TicketId = ticketId,
                    TicketPostId = postId,
                    FileName = fileName,
                    Contents = contents
                };
                if (post.Attachments == null)
                {
                    post.Attachments = new List<TicketAttachment>();
                }
                post.Attachments.Add(attachment);
                post.HasAttachments = true;
                return attachment.Copy();
            }
        }

        /// <summary>The attachment, or null when the post holds none with that id.</summary>
        public TicketAttachment GetAttachmentById(int attachmentId, int postId, int ticketId)
        {
            lock (_store.Lock)
            {
                var post = FindPost(ticketId, postId);
                var attachment = post == null || post.Attachments == null ? null : post.Attachments.Find(a => a.Id == attachmentId);
                return attachment == null ? null : attachment.Copy();
            }
        }

        private TicketPost FindPost(int ticketId, int postId)
        {
            return _store.FindTicket(ticketId).Posts.Find(p => p.Id == postId);
        }
    }
}
