/*
 * Creates a support ticket on a worker thread from the fields gathered in Input. When a file name
 * is set, the file is uploaded and attached to the ticket's last post. The new ticket is then
 * given to the support model on the main thread. Its last post id is recorded as already read, so
 * the ticket's own opening post does not count as new.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Kayako;
using Assets.Core.ViewModel;
using KayakoRestApi.Core.Tickets;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class CreateTicketCmd : BaseKayakoCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Input _input;

        public CreateTicketCmd(Input input) : base("CreateTicket")
        {
            _input = input;
        }

        protected override void Action()
        {
            // please note that parameters must be NOT NULL
            Ticket ticket = _input.Support.Client.Ticket.CreateTicket(_input.Department, _input.Subject, _input.Message, _input.User, _input.TypeId, _input.Subtypeid,
                _input.ServerId, _input.Lang, _input.Metadata, _input.Breadcrumbs);
            if (!string.IsNullOrEmpty(_input.Filename))
            {
                // Runs on the worker thread before the dispatch, so the model receives the ticket
                // with the attachment already set on its post.
                AttachToTicket(ticket);
            }

            AppModel.MainThread.DispatchOrEnqueue("Kayako.CreateTicket", () =>
            {
                _input.Support.UpdateTickets(ticket);
                AddTicketToRead(ticket);
            });
        }

        private void AttachToTicket(Ticket ticket)
        {
            // The attachment goes onto the ticket's last post, which for a new ticket is the post
            // created with it.
            TicketPost post = ticket.LastPost;
            if (post == null)
            {
                Log.Error("Error at adding new post");
                return;
            }

            TicketAttachment attachment = AddAttachment(post.Id, ticket.Id);
            if (attachment != null)
            {
                post.Attachments = new System.Collections.Generic.List<TicketAttachment> {attachment};
                post.HasAttachments = true;
            }
        }

        private TicketAttachment AddAttachment(int postId, int ticketId)
        {
            try
            {
                if (!File.Exists(_input.Filename))
                {
                    return null;
                }

                string fileName = Path.GetFileName(_input.Filename);
                byte[] bytes = File.ReadAllBytes(_input.Filename);
                // The uploading user is taken from AppViewModel.KayakoSupport, not from
                // Input.User.
                return _input.Support.Client.Attachment.AddAttachment(ticketId, postId, AppViewModel.KayakoSupport.User, fileName, Convert.ToBase64String(bytes));
            }
            catch (Exception ex)
            {
                Log.Warn(ex);
            }

            return null;
        }

        /// <summary>
        /// Maps ticket id to the id of its last known post in the settings. A missing map is
        /// created, and an existing entry is overwritten. For example, ticket 42 with last post 7
        /// stores 42 → 7. The map is then assigned back to the setting, which also stores a newly
        /// created map.
        /// </summary>
        private static void AddTicketToRead(Ticket ticket)
        {
            // add ticket to known
            Dictionary<int, int> what = AppModel.Settings.KnownPostsIds ?? new Dictionary<int, int>();
            if (what.ContainsKey(ticket.Id))
            {
                what[ticket.Id] = ticket.LastPost.Id;
            }
            else
            {
                what.Add(ticket.Id, ticket.LastPost.Id);
            }
            AppModel.Settings.KnownPostsIds = what;
        }


        /// <summary>
        /// Request fields for CreateTicket; the reference-type fields are passed straight to the
        /// client.
        /// </summary>
        public class Input
        {
            public ISupport Support;

            public string Subject;
            public string Message;
            public string Breadcrumbs;
            public Dictionary<string, string> Metadata;

            public int TypeId;

            /// <summary>
            /// Optional; left null when no subtype applies.
            /// </summary>
            public int? Subtypeid;

            public int? ServerId;

            /// <summary>
            /// When null or empty, no attachment is uploaded.
            /// </summary>
            public string Filename;

            public string Lang;

            public int User;
            public int Department;
        }
    }
}
