/*
 * Fetches one ticket attachment by attachment, post and ticket id on a worker thread and passes it
 * to the support model. A null result is dropped.
 */
using Assets.Core.Model.Common.Kayako;
using KayakoRestApi.Core.Tickets;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class LoadImageCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly int _attachmentId;
        private readonly int _postId;
        private readonly int _ticketId;

        public LoadImageCmd(ISupport support, int attachmentId, int postId, int ticketId)
            : base("Kayako.LoadImage")
        {
            _attachmentId = attachmentId;
            _postId = postId;
            _ticketId = ticketId;
            _support = support;
        }

        protected override void Action()
        {
            TicketAttachment attachment = _support.Client.Attachment.GetAttachmentById(_attachmentId, _postId, _ticketId);

            if (attachment != null)
            {
                // Called directly on the worker thread, without the main-thread dispatch the other
                // commands use.
                _support.AttachmentWasLoaded(attachment);
            }
        }
    }
}
