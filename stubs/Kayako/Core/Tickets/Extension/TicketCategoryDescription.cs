// Stand-in for the Kayako client's ticket category description (KayakoRestApi.Core.Tickets.Extension).
namespace KayakoRestApi.Core.Tickets.Extension
{
    public class TicketCategoryDescription
    {
        public string Text;
        public string Url;
    }
}
