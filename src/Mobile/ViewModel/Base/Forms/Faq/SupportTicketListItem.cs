/*
 * Turns one ticket into a list row with subject, last post text, date, time and a state index, and
 * opens the ticket's dialog form when clicked.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using KayakoRestApi.Core.Tickets;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
	public class SupportTicketListItem : SimpleContext, ISettableContext<Ticket>
	{
		public enum State
		{
			New,
			Closed,
			Regular
		}

		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Date = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty Message = new StringProperty();
		public readonly IntProperty StateIndex = new IntProperty();
		private Ticket _ticket;

		public void Set(Ticket ticket)
		{
			this._ticket = ticket;
			// Closed tickets get only the Closed state; Date and Time are left unchanged, so a
			// reused row keeps its earlier values.
			if (ticket.IsClosed)
			{
				StateIndex.Set((int) State.Closed);
			}
			else
			{
				Date.Set(_ticket.LastPost == null ? string.Empty : Localizer.GetLocalDateString(_ticket.LastPost.DateTime));
				Time.Set(_ticket.LastPost == null ? string.Empty : Localizer.GetLocalTimeString(_ticket.LastPost.DateTime, false, " "));
				// Open tickets map to 0 (New) when unread and 2 (Regular) when read; Closed is 1.
				StateIndex.Set(!ticket.IsRead ? (int) State.New : (int) State.Regular);
			}
			Title.Set(this._ticket.Subject);
			Message.Set(_ticket.LastPost != null ? _ticket.LastPost.Contents : string.Empty);
		}

		public void OnClick()
		{
			AppViewModel.Forms.Open(FormType.SupportDialogForm, this._ticket);
		}
	}
}
