/*
 * Shows a personal event quest as a row of the global events list. The quest state comes from the
 * base's State reference and is read anew on each call. Set fills the row after the base Set.
 * Refresh fills it again when the user's quest states change, because Subscribe adds that event to
 * the base subscriptions. The countdown and its title follow the state's deadline and whether the
 * quest is completed.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
namespace Assets.Mobile.ViewModel.Base.Forms.GlobalEvents
{
	/// <summary>
	/// Event list entry for a personal event quest, counting down to its deadline. A click opens
	/// the quest's info form.
	/// </summary>
	public class GlobalEventPersonalEventItemContext : GlobalEventSelectorItemContext
	{
		public override void Set(UserReadGuard user, GlobalEventSelectorItemContext.Params data)
		{
			base.Set(user, data);
			SetInfo(user);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.Quests.StatesChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			SetInfo(user);
		}

		protected override DateTime? GetExpirationTime(UserReadGuard user)
		{
			// No state reference, or no state behind it, gives no countdown.
			var state = State.IsNull ? null : State.Get(user);
			return state != null ? state.TimeDeadline : null;
		}

		protected override string GetDurationTitle(UserReadGuard user)
		{
			var state = State.IsNull ? null : State.Get(user);
			// Passes whether the quest is completed, so the title follows the quest's progress.
			return state != null ? TournamentHelper.GetTimeDeadlineText(state.StateId == QuestStateId.Completed) : string.Empty;
		}

		private void SetInfo(UserReadGuard user)
		{
			var state = State.IsNull ? null : State.Get(user);
			// When the state or its quest can't be found, the row keeps what it showed before.
			if (state == null)
				return;
			var quest = user.Quests[state.QuestId];
			if (quest == null)
				return;

			// The quest id becomes the row's event id.
			EventId = state.QuestId;
			Name.Set(quest.Name);
			IconUrl.Set(quest.IconUrlMobile);
			StateId.Set((int)state.StateId);
			QuestStateText.Set(GlobalEventsHelper.GetQuestStateText(state.StateId));
			// Any state but Completed counts as active.
			IsActive.Set(state.StateId != QuestStateId.Completed);
		}

		protected override void ClickListItem()
		{
			// Without a state reference a click does nothing.
			if (!State.IsNull)
				AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(State));
		}
	}
}
