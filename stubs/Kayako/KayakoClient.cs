// Stand-in for the Kayako support desk REST client (KayakoRestApi.KayakoClient): a small working
// replacement that keeps what is created through it in this process's memory.
using KayakoRestApi.Controllers;

namespace KayakoRestApi
{
    public class KayakoClient
    {
        private readonly KayakoStore _store = new KayakoStore();

        /// <summary>The device id, keys and desk url are accepted as given; nothing is sent anywhere.</summary>
        public KayakoClient(string deviceGuid, string apiKey, string secretKey, string url)
        {
            User = new UserController(_store);
            Ticket = new TicketController(_store);
            Attachment = new AttachmentController(_store);
            Knoweledgebase = new KnowledgebaseController();
        }

        public UserController User { get; }

        public TicketController Ticket { get; }

        public AttachmentController Attachment { get; }

        public KnowledgebaseController Knoweledgebase { get; }
    }
}
