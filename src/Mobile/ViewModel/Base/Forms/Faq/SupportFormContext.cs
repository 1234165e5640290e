/*
 * Drives the support ticket list screen: it filters the loaded tickets by type, status and subject
 * text and keeps the list current. OnEnabled starts service initialisation with OnInit as the
 * callback and hooks DummyRefresh to service updates and filter selections, and OnDisabled removes
 * exactly those hooks. OnInit fills both drop-downs, and every later rebuild goes through SetItems
 * and IsNeedToDisplay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using KayakoRestApi.Core.Tickets;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
	public class SupportFormContext : FormContext
	{
		public readonly BoolProperty HaveTickets = new BoolProperty();

		public readonly DropDownContext StatusFilters = new DropDownContext();

		public readonly DropDownContext TicketTypeFilters = new DropDownContext();

		public readonly StringProperty SearchText = new StringProperty();
		public readonly ContextList<SupportTicketListItem> Items = new ContextList<SupportTicketListItem>();

		public readonly BoolProperty Inited = new BoolProperty();

		public SupportFormContext()
		{
		}

		/// <summary>
		/// Maps category title to type id; it is static, so it is shared by every instance of this
		/// form, and OnInit rebuilds it.
		/// </summary>
		private static Dictionary<string, int> _ticketTypes = new Dictionary<string, int>();

		protected override void OnEnabled()
		{
			this.TitleText.SetLocalizedValue("forms-supportFormContext-title");

			AppViewModel.KayakoSupport.InitConversion(OnInit);

			AppViewModel.KayakoSupport.OnUserUpdated.Subscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnTicketsUpdated.Subscribe(DummyRefresh);

			SearchText.Set(string.Empty);

			this.StatusFilters.OnItemSelected += DummyRefresh;
			this.TicketTypeFilters.OnItemSelected += DummyRefresh;
		}

		protected override void OnDisabled()
		{
			AppViewModel.KayakoSupport.OnUserUpdated.Unsubscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnTicketsUpdated.Unsubscribe(DummyRefresh);

			StatusFilters.OnItemSelected -= DummyRefresh;
			TicketTypeFilters.OnItemSelected -= DummyRefresh;
		}

		/// <summary>
		/// Clears the search text so only the drop-down filters apply, and does nothing until the
		/// support service reports that it is initialised.
		/// </summary>
		private void DummyRefresh()
		{
			if (!AppViewModel.KayakoSupport.IsInited)
				return;

			SearchText.Set(string.Empty);
			SetItems();
		}

		private void OnInit()
		{
			if (AppViewModel.KayakoSupport.TicketCategories == null)
				return;

			_ticketTypes.Clear();
			// Only categories with a non-null Description become type filters; two such categories
			// with the same title make ToDictionary throw.
			_ticketTypes = AppViewModel.KayakoSupport.TicketCategories.Where(ticket => ticket.Description != null).ToDictionary(ticket => ticket.Title, ticket => ticket.Id);
			HaveTickets.Set(AppViewModel.KayakoSupport.Tickets.Count > 0);

			// Slot 0 holds the localized "all" entry, so two categories give a three-item array
			// with their titles in slots 1 and 2.
			var ticketsTypesList = new string[_ticketTypes.Count + 1];

			ticketsTypesList[0] = Localizer.Instance.Localize("forms-supportForm-filter-all");

			var i = 1;
			foreach (var keyValuePair in _ticketTypes)
			{
				ticketsTypesList[i] = keyValuePair.Key;
				i++;
			}

			TicketTypeFilters.Set(ticketsTypesList, 0, false);
			// This order must match the Status enum, because IsNeedToDisplay casts the selected
			// index straight to Status.
			StatusFilters.Set(new[] { "forms-supportForm-filter-all", "forms-supportForm-filter-open", "forms-supportForm-filter-notRead", "forms-supportForm-filter-closed" }, 0);

			Inited.Set(true);
		}

		private void SetItems()
		{
			// Tickets without a last post are dropped; the rest come open before closed, then
			// unread before read, then newest last post first.
			var tickets = AppViewModel.KayakoSupport.Tickets.Where(t => IsNeedToDisplay(t) && t.LastPost != null).OrderBy(t => t.IsClosed).ThenBy(t => t.IsRead).ThenByDescending(t => t.LastPost.DateTime);
			Items.Set(tickets);
			HaveTickets.Set(AppViewModel.KayakoSupport.Tickets.Count > 0);
		}

		public void CreateTicket()
		{
			if (!AppViewModel.KayakoSupport.IsInited)
				return;

			AppViewModel.Forms.Open(FormType.SupportTicketsManagerForm, new SupportTicketsManagerContext.State {ShowTicketsList = true});
		}

		public void Search()
		{
			if (!AppViewModel.KayakoSupport.IsInited)
				return;

			StatusFilters.SetIndex(0);
			TicketTypeFilters.SetIndex(0);
			SetItems();
		}

		public enum Status
		{
			All,
			Open,
			NotReaded,
			Closed
		}

		private bool IsNeedToDisplay(Ticket ticket)
		{
			var ticketType = TicketTypeFilters.CurrValue;

			// Index 0 is the "all" entry; any other selection needs a known title whose id equals
			// the ticket's TypeId.
			if (TicketTypeFilters.Index != 0 && (!_ticketTypes.ContainsKey(ticketType) || ticket.TypeId != _ticketTypes[ticketType])) return false;

			if (!String.IsNullOrEmpty(SearchText) && SearchText.Value.Trim() != String.Empty && ticket.Subject.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) == -1) return false;

			// Example: index 2 becomes NotReaded and keeps only unread tickets, and an index above
			// 3 throws.
			var curStatus = (Status) StatusFilters.Index;

			switch (curStatus)
			{
				case Status.All:
					return true;
				case Status.Closed:
					return ticket.IsClosed;
				case Status.NotReaded:
					return !ticket.IsRead;
				case Status.Open:
					return !ticket.IsClosed;
				default:
					throw new IndexOutOfRangeException("Invalid status filter!");
			}
		}
	}
}
