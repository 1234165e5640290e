// Stand-in for the Kayako client's post attachment (KayakoRestApi.Core.Tickets.TicketAttachment).
namespace KayakoRestApi.Core.Tickets
{
    public class TicketAttachment
    {
        public int Id;
        public int TicketId;
        public int TicketPostId;
        public string FileName;

        /// <summary>The file's bytes in Base64.</summary>
        public string Contents;

        internal TicketAttachment Copy()
        {
            return (TicketAttachment) MemberwiseClone();
        }
    }
}
