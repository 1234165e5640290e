/*
 * Support dialog form whose posts are shown through MilitarySupportDialogListItem rows. GetItems
 * streams the incoming posts through unchanged, and SetItems hands them to the Items list, which
 * builds one row of the derived item type per post.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.Faq;
using KayakoRestApi.Core.Tickets;
using System.Collections.Generic;


namespace Assets.Mobile.ViewModel.Military.Forms.Faq
{
        
    public class MilitarySupportDialogFormContext: SupportDialogFormContext
    {
        public MilitarySupportDialogFormContext()
        {
        }

        protected override void SetItems(IEnumerable<TicketPost> items)
        {
            // The setter is typed against the base list item and post types, while
            // Set<MilitarySupportDialogListItem> picks the derived class, so every row gets that
            // subclass's InitRateContext.
            Items.GetSetter<Assets.Mobile.ViewModel.Base.Forms.Faq.SupportDialogListItem, KayakoRestApi.Core.Tickets.TicketPost>(items)
                .Set<MilitarySupportDialogListItem>();
        }

        protected override IEnumerable<TicketPost> GetItems(IEnumerable<TicketPost> messages)
        {
            // Because this is an iterator, the null check runs only when enumeration starts, and a
            // null sequence then yields an empty result instead of throwing in foreach.
            if (messages == null)
            {
                yield break;
            }
            foreach (var post in messages)
            {
                yield return post;
            }
        }
    }

}
