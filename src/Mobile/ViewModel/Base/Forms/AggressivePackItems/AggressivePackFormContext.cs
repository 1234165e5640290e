/*
 * Form showing a single first-deposit pack. On each refresh it resolves the quest state, either
 * the one referenced in the form state or the user's first deposit state, and closes the form if
 * that quest is missing, completed or not among the opened states. Otherwise it passes the pack
 * context parameters taken from the form state, with closing the form as the callback.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Bank;

namespace Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems
{
	[ViewModelInject(FormType.AggressivePackItemsForm)]
	public class AggressivePackFormContext : FormContext<AggressivePackFormContext.State>
	{
		public readonly AggressivePackContext AggressivePack;

		public AggressivePackFormContext()
		{
			AggressivePack = GetAggressivePackContext();
		}

		/// <summary>
		/// Called from the constructor, so an override runs before a subclass's constructor body
		/// and must not rely on what that body sets up.
		/// </summary>
		protected virtual AggressivePackContext GetAggressivePackContext()
		{
			return new AggressivePackContext();
		}

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.SetLocalizedValue("forms-aggressivePackForm-title");
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Quests.StatesChanged);
			Subscriber.Enable(AppModel.Payments.OnProductsChange);
		}

		protected override void Refresh(UserReadGuard user)
		{
			CanGoBack.Set(CurrentState.ShowBackButton);
			// A null QuestStateRef means no specific quest was requested, so the user's first
			// deposit state is used instead.
			var state = !CurrentState.QuestStateRef.IsNull
				? CurrentState.QuestStateRef.Get(user)
				: user.Quests.GetFirstDepositState();

			// The quest must also appear among the opened states, matched by QuestId rather than
			// by the state object itself.
			var openedState = state == null ? null : user.Quests.OpenedStates.FirstOrDefault( s => s.QuestId == state.QuestId );

			if (state == null || state.StateId == QuestStateId.Completed || openedState == null)
			{
				AppViewModel.Forms.CloseSync();
				return;
			}
			// Discount and CreatedAsSpecialOffer are passed through from the form state unchanged,
			// and RefreshContext is false.
			AggressivePack.Set(new AggressivePackContext.Params
			{
				State = UserRef.Make(user, state),
				SwitchTrophyItemValues = true,
				Callback = AppViewModel.Forms.Close,
				Discount = CurrentState.Discount,
				RefreshContext = false,
				CreatedAsSpecialOffer = CurrentState.CreatedAsSpecialOffer
			});
		}

		public class State
		{
			public QuestDepositDiscount Discount;
			public UserRef<QuestState> QuestStateRef;
			public UserRef<UserPromotionOffer> PromotionOffer;
			public int ColorIndex;
			public bool ShowBackButton;
			public bool CreatedAsSpecialOffer;
		}
	}
}
