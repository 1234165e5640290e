// Stand-in for the Kayako client's support user (KayakoRestApi.Core.Users.UserData).
using System.Collections.Generic;
using KayakoRestApi.Core.Tickets.Extension;

namespace KayakoRestApi.Core.Users
{
    public class UserData
    {
        public int UserId;
        public int DepartmentId;
        public List<TicketCategory> TicketCategories;
    }
}
