/*
 * Specializes the shared troops-sending form for military orders by overriding its hooks. It
 * always asks for an optimal squad and does not separate troop kinds. Reconnaissance orders are
 * limited to recon troops, and every other order gets all kinds. Defense validation and the
 * second-state hooks are no-ops. After the base class fills the sector and bunker troop lists, it
 * hooks each item's selection event so that one troop item is tracked as active and drives the
 * detail panel's visibility. Each refresh also builds a localized title from the current filter
 * category and target.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using System;
using System.Collections.Generic;
namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
	public class MilitaryTroopsSendingContext : TroopsSendingContext
	{
		public readonly VariableContext<TroopItemContext> ActiveTroop = new VariableContext<TroopItemContext>(null);
        public readonly BoolProperty ActiveTroopVisibility = new BoolProperty();
        public readonly BoolProperty ShowTroopsSelection = new BoolProperty();
        public readonly StringProperty TroopsTitle = new StringProperty();

        protected override bool IsOptimalSquadRequired { get { return true; } }
		protected override bool IsKindSeparationNeeded { get { return false; } }
		/// <summary>
		/// Attacking orders try attacking troops before defensive ones; the defensive order below
		/// reverses this.
		/// </summary>
		protected override TroopsKindId[] AttackingTroopsSelectionOrder { get { return new[] { TroopsKindId.Attacking, TroopsKindId.Defensive }; } }
		protected override TroopsKindId[] DefensiveTroopsSelectionOrder { get { return new[] { TroopsKindId.Defensive, TroopsKindId.Attacking }; } }

		protected override void OnEnabled()
		{
			// Resets the detail panel to hidden each time the form is enabled, before the base
			// class runs its own enabling logic.
			ActiveTroopVisibility.Set(false);
			base.OnEnabled();
		}

		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);

			TroopsTitle.Set(GetTroopsTitle());
		}

		protected override void SetTroopsInfo(UserReadGuard user)
		{
			base.SetTroopsInfo(user);

			// Selection is offered only while the power limit is not reached and the filter is
			// neither allied units nor this user's bunker. For example, the ThisUserInBunker
			// filter hides it whatever the power state is.
			ShowTroopsSelection.Set(!BattlesParameters.IsPowerLimitReached &&
			                        CurrentState.Filter.CategoryFilter != TroopsFilterCategories.AllyUnit &&
			                        CurrentState.Filter.CategoryFilter != TroopsFilterCategories.ThisUserInBunker);

			// Both lists feed the same handler, so picking a troop in one list replaces an active
			// troop from the other.
			foreach (var troopItemContext in SectorTroopsInfo.TroopsList)
				troopItemContext.OnSelected += OnTroopSelected;

			foreach (var troopItemContext in BunkerTroopsInfo.TroopsList)
				troopItemContext.OnSelected += OnTroopSelected;
		}

		/// <summary>
		/// Ignores the state and mine flag: Intelligence yields only Recon, and every other order
		/// yields All.
		/// </summary>
		protected override TroopsKindId[] GetFilters(TroopsOrderId orderId, FormStates state, Boolean isDynamicMine)
		{
			switch (orderId)
			{
				case TroopsOrderId.Intelligence:
					return new[] { TroopsKindId.Recon };
			}

			return new[] { TroopsKindId.All };
		}

		protected override Boolean ValidateDefenseTroopsForAttack(UserReadGuard user,
			TroopsPayload sectorTroopsPayload,
			Troops bunkerTroops,
			int targetId,
			EffectTypeId currentUserShield)
		{
			return true;
		}

		/// <summary>
		/// Keeps at most one active troop. Choosing a different item clears the previous item's
		/// IsSelected and makes the new one active. Choosing the same item again only re-reads its
		/// flag, so an item toggled off hides the panel. Null input is ignored.
		/// </summary>
		public void OnTroopSelected(TroopItemContext troopItemContext)
		{
			if (troopItemContext == null)
				return;

			if (ActiveTroop.Value != troopItemContext)
			{
				if (ActiveTroop.Value != null)
					ActiveTroop.Value.IsSelected.Set(false);

				ActiveTroop.SetValue(troopItemContext);
			}

			// Visibility follows the active item's own IsSelected flag rather than being forced to
			// true.
			ActiveTroopVisibility.Set(ActiveTroop.Value.IsSelected);
		}

		protected override TroopsKindId[] GetTroopsKindIds()
		{
			// The kind list comes from the shared helper, using the stored form state, the current
			// order and whether the mine is dynamic.
			return TroopsSendingHelper.GetTroopsKindIds(_formState, CurrentState.OrderId,
				CurrentState.MineInfo.IsDynamicMine, true);
		}

		protected override String GetSendButtonText(Boolean forward,
			FormStates state)
		{
			// Returns localization keys rather than display text.
			return forward ? "forms-common-buttonSendTroops" : "forms-common-buttonReturnTroops";
		}

		protected override void SaveFirstStateTroopsSelection(DynamicMineInfo mineInfo,
			ref Dictionary<int, long> sectorTroops,
			ref Dictionary<int, long> bunkerTroops)
		{
		}

		/// <summary>
		/// Returns false unconditionally; the other second-state hooks here are empty or return
		/// true.
		/// </summary>
		protected override Boolean TrySetSecondFormState(DynamicMineInfo mineInfo,
			TroopsPayload sectorTroopsPayload,
			Troops bunkerTroops)
		{
			return false;
		}

		protected override void FilterSecondStateTroops(DynamicMineInfo mineInfo,
			ref Dictionary<int, long> sectorTroops,
			ref Dictionary<int, long> bunkerTroops)
		{
		}

		protected override Boolean ValidateFirstStateSelection(DynamicMineInfo mineInfo,
			ref TroopsPayload sectorTroopsPayload,
			ref Troops bunkerTroops)
		{
			// Only a mine in the first form state gets the dynamic-mine check, which may replace
			// the ref arguments; any other state passes.
			return mineInfo.FormState != FormStates.FirstState || ValidateDynamicMineSelection(mineInfo, ref sectorTroopsPayload, ref bunkerTroops);
		}

		protected override Boolean ValidateSecondStateSelection(DynamicMineInfo mineInfo,
			ref TroopsPayload sectorTroopsPayload,
			ref Troops bunkerTroops)
		{
			return true;
		}

		private String GetTroopsTitle()
		{
			// The title counts as coming from a dynamic mine only when this user's troops are in
			// another sector and that mine is dynamic.
			var fromDynamicMine = CurrentState.Filter.CategoryFilter == TroopsFilterCategories.ThisUserInOtherSector &&
			                      CurrentState.MineInfo.IsDynamicMine;

			var title = TroopsLocalizationHelper.GetTroopsInfoTitle(CurrentState.Filter.CategoryFilter, null, CurrentState.FilterSettings.TargetId,
				fromDynamicMine);

			// A null or empty key from the helper yields an empty title instead of a localizer
			// lookup.
			return !String.IsNullOrEmpty(title) ? Core.Model.Common.Localization.Localizer.Instance.Localize(title) : String.Empty;
		}
	}
}
