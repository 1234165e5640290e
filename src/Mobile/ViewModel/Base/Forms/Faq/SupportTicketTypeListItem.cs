/*
 * List row for one ticket category: it shows the category title and, on click, opens the tickets
 * manager form for that category with the ticket list hidden.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using KayakoRestApi.Core.Tickets.Extension;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
    public class SupportTicketTypeListItem : SimpleContext, ISettableContext<TicketCategory>
    {
        public readonly StringProperty Title = new StringProperty();

        public void Set(TicketCategory ticketCategory)
        {
            this.Title.Set(ticketCategory.Title);
            this._ticketCategory = ticketCategory;
        }

        /// <summary>
        /// Set must run first, because the click passes the stored category, which is otherwise
        /// null.
        /// </summary>
        public void OnClick()
        {
            AppViewModel.Forms.Open(FormType.SupportTicketsManagerForm, new SupportTicketsManagerContext.State
            {
                TicketCategory = _ticketCategory,
                ShowTicketsList = false
            });
        }

        private TicketCategory _ticketCategory;
    }
}
