// Stand-in for the Kayako client's ticket post (KayakoRestApi.Core.Tickets.TicketPost).
using System;
using System.Collections.Generic;

namespace KayakoRestApi.Core.Tickets
{
    public class TicketPost
    {
        public int Id;
        public int TicketId;
        public DateTime DateTime;
        public string Contents;
        public bool IsAdministrator;
        public bool HasAttachments;
        public List<TicketAttachment> Attachments;
        public bool IsSurveyComment;
        public int Rating;
        public int RateTicketId;

        internal TicketPost Copy()
        {
            var copy = (TicketPost) MemberwiseClone();
            copy.Attachments = Attachments == null ? null : Attachments.ConvertAll(a => a.Copy());
            return copy;
        }
    }
}
