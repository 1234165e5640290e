// Stand-in for the Kayako client's ticket category (KayakoRestApi.Core.Tickets.Extension).
using System.Collections.Generic;

namespace KayakoRestApi.Core.Tickets.Extension
{
    public class TicketCategory
    {
        public int Id;
        public string Title;
        public TicketCategoryDescription Description;
        public List<TicketSubCategory> SubCategories;
    }
}
