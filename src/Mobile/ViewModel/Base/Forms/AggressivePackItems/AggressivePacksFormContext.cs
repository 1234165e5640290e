/*
 * Form listing every first-deposit pack next to an attack and defense boost offer. Each refresh
 * rebuilds one item per first-deposit state and selects the pack whose bonuses contain the black
 * market item requested in the form state. The request is cleared on the first match, so only that
 * pack is picked and later refreshes select nothing. The form closes when there are no packs and
 * the boost offer is inactive, and Close can be replaced by an action supplied in the state.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems
{
	[ViewModelInject(FormType.AggressivePacksForm)]
	public class AggressivePacksFormContext : FormContext<AggressivePacksFormContext.State>
	{
		public readonly AttackDefenseBoostItemOfferContext AttackDefenseBoostItemOffer = new AttackDefenseBoostItemOfferContext();
		public readonly ContextList<AggressivePackContext> Items = new ContextList<AggressivePackContext>();
		public readonly IntProperty CurrentPackIndex = new IntProperty();

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.SetLocalizedValue("forms-aggressivePacksForm-title");
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Quests.AggressiveStatesChanged);
			Subscriber.Enable(AppModel.Payments.OnProductsChange);
		}

		protected override void OnDisabled()
		{
			base.OnDisabled();
			// Resets the selection so a later enable does not show a stale pack index.
			CurrentPackIndex.Set(-1);
		}

	    protected override void Refresh(UserReadGuard user)
	    {
	        CheckEmptyState();

	        var openedStates = user.Quests.GetFirstDepositStates();
	        var isAttackBoostOfferActive = AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user);

	        // Close here goes through the override below, so a CloseReplaceAction runs instead of
	        // closing when one is set.
	        if (openedStates.Count == 0 && !isAttackBoostOfferActive)
	        {
	            Close();
	            return;
	        }

	        var currentPackIndex = -1;
	        var paramsList = new List<AggressivePackContext.Params>();

	        for (var i = 0; i < openedStates.Count; i++)
	        {
	            var stateRef = openedStates[i];
	            // After the first match CurrentState.Clear() drops the requested item, so
	            // IsAvailable is false for every later state and the first matching index is kept;
	            // with matches at 1 and 3 the selection is 1.
	            if (IsAvailable(user, stateRef))
	            {
	                currentPackIndex = i;
	                CurrentState.Clear();
	            }

	            paramsList.Add(new AggressivePackContext.Params
	            {
	                State = UserRef.Make(user, stateRef),
	                SwitchTrophyItemValues = false,
	                Callback = MarkAsDirty,
	                ColorIndex = i + 1
	            });
	        }

	        Items.Set(paramsList);
	        // A value of -1 means no pack is selected.
	        CurrentPackIndex.Set(currentPackIndex);
	    }

		protected bool IsAvailable(UserReadGuard user, QuestState state)
		{
			// Without a requested item id no pack counts as available.
			if (!CurrentState.HasValue)
			{
				return false;
			}

			var bonuses = user.Quests.GetBonuses(state);
			return (bonuses != null) && bonuses.ContainBlackMarketItem(CurrentState.Value);
		}

		public class State
		{
			public int? BlackMarketItemId;
			public Action CloseReplaceAction;

			public State()
				: this(null)
			{
			}

			public State(int? blackMatketItemId, Action closeReplaceAction = null)
			{
				BlackMarketItemId = blackMatketItemId;
				CloseReplaceAction = closeReplaceAction;
			}
			public int Value
			{
				// Falls back to 0 when no id is set; IsAvailable checks HasValue before reading
				// this.
				get { return BlackMarketItemId.HasValue ? BlackMarketItemId.Value : 0; }
			}

			public bool HasValue
			{
				get { return BlackMarketItemId.HasValue; }
			}

			public void Clear()
			{
				BlackMarketItemId = null;
			}
		}

		public override void Close()
		{
			// When a CloseReplaceAction is set it takes the place of closing entirely and
			// base.Close is not called.
			if (CurrentState!=null && CurrentState.CloseReplaceAction!=null)
			{
				CurrentState.CloseReplaceAction.Invoke();
				return;
			}
			base.Close();			
		}
	}
}
