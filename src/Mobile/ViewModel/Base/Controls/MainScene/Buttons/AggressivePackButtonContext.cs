/*
 * Drives the main-scene button for first-deposit ("aggressive") packs and the attack/defense boost
 * item offer. The button is hidden when the feature flag is off, and otherwise shows while a
 * first-deposit quest state or an active boost offer exists. Both GetVisibility and Set keep a
 * reference to the pending pack with the earliest deadline. That reference feeds the countdown in
 * GetTimerText. The button's badge counts the pending packs plus one for an active offer, and the
 * icon index picks among the offer, a pack with construction workers, or a plain pack. A tap opens
 * the pack list when there is more than one item, else the single-pack form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
	public class AggressivePackButtonContext: MainUiButtonContext
	{
		/// <summary>
		/// Reference to the pack shown in the timer. It is replaced only when the quest states are
		/// non-null, so otherwise it keeps its previous value.
		/// </summary>
		private UserRef<QuestState> _aggressivePackState;

		/// <summary>
		/// Member order fixes the icon indices: 0 plain pack, 1 pack with workers, 2 boost offer.
		/// </summary>
		private enum AggressivePackIcon
		{
			AggresivePack,
			OfferWithWorker,
			AttackDefenseBoostItemOffer
		}

		public AggressivePackButtonContext()
		{
		}

		public override void Set(UserReadGuard user)
		{
			// Base Set computes IsVisible through GetVisibility, which also refreshes
			// _aggressivePackState before it is used below.
			base.Set(user);

			if(!IsVisible)
				return;

			var states = user.Quests.GetFirstDepositStates();
			var isAttackDefenseBoostItemOfferActive = AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user);

			if(states != null)
			{
				_aggressivePackState = new UserRef<QuestState>(user, GetNearestAggressivePack(states));
			}

			IconIndex.Set(GetIconIndex(states, isAttackDefenseBoostItemOfferActive));
			// One for an active offer plus the number of states: an active offer and two pending
			// packs gives 3.
			var amount = (isAttackDefenseBoostItemOfferActive ? 1 : 0) + (states == null ? 0 : states.Count);
			Amount.Set(amount);
		}

		/// <summary>
		/// Picks the state with the earliest FirstDepositDeadline, skipping null entries. A state
		/// replaces the current pick only when both deadlines are set and the new one is earlier.
		/// For deadlines 10:00, none, 09:00, the result is 09:00. If the first non-null state has
		/// no deadline, it is kept.
		/// </summary>
		private static QuestState GetNearestAggressivePack(IEnumerable<QuestState> states)
		{
			if (states == null)
			{
				return null;
			}

			QuestState current = null;

			foreach (var state in states.Where(state => state != null))
			{
				if (current == null)
				{
					current = state;
				}
				else if (current.FirstDepositDeadline != null && state.FirstDepositDeadline != null && current.FirstDepositDeadline.Value > state.FirstDepositDeadline.Value)
				{
					current = state;
				}
			}

			return current;
		}

		private static int GetIconIndex(IEnumerable<QuestState> states, bool isAttackDefenseBoostItemOfferActive = false)
		{

			// An active offer takes priority over any pack icon.
			if (isAttackDefenseBoostItemOfferActive)
				return (Int32)AggressivePackIcon.AttackDefenseBoostItemOffer;

			// -1 is used when there is neither an offer nor any pack.
			if (states == null)
				return -1;

			var hasOfferWithWorker = HasOfferWithWorker(states);

			return hasOfferWithWorker ? (Int32)AggressivePackIcon.OfferWithWorker : (Int32)AggressivePackIcon.AggresivePack;
		}

		private static bool HasOfferWithWorker(IEnumerable<QuestState> states)
		{
			// Reads its own user guard, or the current one, because GetIconIndex receives no
			// guard.
			using(var user = AppModel.ReadUserOrUseCurrent())
			{
				return states.Any(s => IsOfferHasWorker(user, s));
			}
		}

		private static bool IsOfferHasWorker(UserReadGuard user, QuestState state)
		{
			var quest = user.Quests[state.QuestId];
			return quest != null && quest.Bonuses.ConstructionWorkers > 0;
		}

		protected override bool GetVisibility(UserReadGuard user)
		{
			if(!AppModel.Settings.Features.AggressivePacks.Enabled)
				return false;

			var states = user.Quests.GetFirstDepositStates();

			if(states != null)
			{
				_aggressivePackState = new UserRef<QuestState>(user, GetNearestAggressivePack(states));
			}

			var isAttackDefenseBoostItemOfferActive = AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user);

			// Visible when a nearest pack is referenced or the boost offer is active.
			return _aggressivePackState.IsNull == false || isAttackDefenseBoostItemOfferActive;
		}

		protected override string GetTimerText(UserReadGuard user)
		{
			var isAttackDefenseBoostItemOfferActive = AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user);
			// The offer's countdown takes precedence; when the offer has no time left, the code
			// falls through to the pack deadline.
			if (isAttackDefenseBoostItemOfferActive)
			{
				var time = AttackDefenseBoostItemOfferHelper.GetOfferLeftTime();
				if(time != null) {
					return GetTime(time);
				}
			}

			var questState = _aggressivePackState.Get(user);
			if(questState == null || questState.FirstDepositDeadline == null)
			{
				return string.Empty;
			}

			// Once the deadline has passed, the context is marked dirty so it recomputes its
			// state, and the timer shows nothing meanwhile.
			if (questState.FirstDepositDeadline.Value < user.Normalization.Time)
			{
				this.MarkAsDirty();
			}
			else
			{
				var difference = questState.FirstDepositDeadline.Value - user.Normalization.Time;

				return GetTime(difference);
			}

			return string.Empty;
		}

		public override void OnClick()
		{
			if(!AppModel.Settings.Features.AggressivePacks.Enabled)
				return;

			Boolean isSeveralItems;

			using(var user = AppModel.ReadUser())
			{
				// More than one pack, or any pack together with an active offer, opens the list
				// form. Otherwise the single-item form opens with a back button.
				isSeveralItems = user.Quests.GetFirstDepositStates().Count > 1
					|| AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user);
			}

			if(isSeveralItems)
				AppViewModel.Forms.Open(Core.ViewModel.FormType.AggressivePacksForm);
			else
				AppViewModel.Forms.Open(Core.ViewModel.FormType.AggressivePackItemsForm, new AggressivePackFormContext.State
				{
					ShowBackButton = true,
				});
		}
	}
}
