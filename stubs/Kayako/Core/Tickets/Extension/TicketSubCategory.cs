// Stand-in for the Kayako client's ticket sub-category (KayakoRestApi.Core.Tickets.Extension).
using System.Collections.Generic;

namespace KayakoRestApi.Core.Tickets.Extension
{
    public class TicketSubCategory
    {
        public int Id;
        public string Title;

        /// <summary>The titles of the fields a ticket of this sub-category asks for.</summary>
        public List<string> TicketParams;
    }
}
