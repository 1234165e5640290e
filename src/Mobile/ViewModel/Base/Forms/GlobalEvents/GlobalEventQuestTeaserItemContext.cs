/*
 * Shows a coming quest event as a teaser row of the global events list. Set stores the event
 * before the base Set so the overridden hooks can read it. It then fills the texts and the picture
 * from the event's quest data and fixes the state to Teaser. The countdown runs to the end of the
 * event's date filter.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
namespace Assets.Mobile.ViewModel.Base.Forms.GlobalEvents
{
	/// <summary>
	/// Event list entry that announces a coming quest event, counting down to the end of its
	/// announcement.
	/// </summary>
	public class GlobalEventQuestTeaserItemContext : GlobalEventSelectorItemContext
	{
		private GlobalEvent _event;

		public override void Set(UserReadGuard user, GlobalEventSelectorItemContext.Params data)
		{
			_event = data.Event;
			base.Set(user, data);
			// An event without quest data keeps only what the base Set filled.
			if (_event == null || _event.GlobalEventQuestData == null)
				return;

			Name.Set(_event.GlobalEventQuestData.UpcomingEventName);
			ButtonText.Set(_event.GlobalEventQuestData.UpcomingEventText);
			IconUrl.Set(_event.GlobalEventQuestData.UpcomingEventPictureUrl);
			EventStateId.Set((int)GlobalEventState.Teaser);
		}

		protected override long? GetEventId(GlobalEventSelectorItemContext.Params data)
		{
			return data.Event != null ? data.Event.Id : (long?)null;
		}

		protected override DateTime? GetExpirationTime(UserReadGuard user)
		{
			// No event or no date filter gives no countdown.
			return _event != null && _event.DateFilter != null ? _event.DateFilter.DateTo : null;
		}

		protected override string GetDurationTitle(UserReadGuard user)
		{
			string duration = (string)this.Duration ?? string.Empty;
			// The deadline title shows only while the countdown text is not empty.
			return !string.IsNullOrEmpty(duration) ? TournamentHelper.GetTimeDeadlineText(false) : string.Empty;
		}
	}
}
