/*
 * Receiver of support-desk data built on KayakoRestApi types. Its update methods take a
 * knowledgebase category, one ticket or a list of tickets, ticket posts by ticket id, user data, a
 * loaded attachment and an unread count. Client exposes the REST client and Notes exposes the
 * article note manager.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Kayako.Articles;
using KayakoRestApi;
using KayakoRestApi.Core.Knowledgebase;
using KayakoRestApi.Core.Tickets;
using KayakoRestApi.Core.Users;

namespace Assets.Core.Model.Common.Kayako
{
    public interface ISupport
    {
        void UpdateKnowledgebase(KnowledgebaseCategory knowledgebase);
        void UpdateTickets(Ticket ticket);
        void UpdateTickets(List<Ticket> tickets);
        void UpdateTicket(int ticketId);
        void UpdateTicketPosts(int ticketId, List<TicketPost> posts);
        void UpdateTicketPosts(int ticketId, TicketPost post);
        void UpdateUser(UserData user);
        void AttachmentWasLoaded(TicketAttachment attachment);
        void UpdateUnreadCount(int count);
        KayakoClient Client { get; }
        ArticlesNoteManager Notes { get; }
    }
}
