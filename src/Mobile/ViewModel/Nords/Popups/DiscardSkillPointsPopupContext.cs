/*
 * Popup view model for discarding skill points through a black-market item, with an option to buy
 * the item first when none is in stock. Refresh reads the item's price and stock count from the
 * user and publishes them through bindable properties. OnUse runs the item-based discard command
 * directly. OnBuyAndUse opens a purchase confirmation whose action buys one item and, on success,
 * runs the same discard. A successful discard calls the caller's callback and then closes the
 * popup.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Skills.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Nords.Popups
{
	internal class DiscardSkillPointsPopupContext : PopupContextRefreshable<DiscardSkillPointsPopupContext.State>
	{
		public class State
		{
			public Dictionary<int, int> PointsToDiscard;
			public Action Callback;
		}

		/// <summary>
		/// Black-market item type id, used for the price and stock lookup in Refresh and for the
		/// purchase in OnBuyAndUse.
		/// </summary>
		private const int ItemId = 1500;
		/// <summary>
		/// Filled by Refresh and passed to the purchase confirmation. It stays unset if Refresh
		/// returned early because the item type has no price.
		/// </summary>
		private Resources _price;

		public readonly BoolProperty IsBought = new BoolProperty();
		public readonly StringProperty AmountInStock = new StringProperty();
		public readonly LongProperty Price = new LongProperty();

		public DiscardSkillPointsPopupContext()
		{
		}


		protected override void Refresh(UserReadGuard user)
		{
			var type = StaticData.Current.BlackMarketData.GetType(ItemId);

			// An item type without a price leaves all three bound properties at their previous
			// values.
			if (!type.HasPrice)
				return;

			_price = user.Shop.GetBlackMarketItemPrice(type);

			Price.Set((long)_price.GoldMoney);

			var amount = user.BlackMarket.GetItemsCount(type);

			AmountInStock.Set(amount);
			// True when at least one item is in stock; for example, a count of 0 gives false.
			IsBought.Set(amount > 0);
		}

		void ExecuteDiscarding()
		{
			var cmd = new DiscardPointsByItemCmd(CurrentState.PointsToDiscard);

			// The callback and the close run only when the command succeeds; otherwise the popup
			// stays open.
			cmd.IfOk(x =>
			{
				if (CurrentState.Callback != null)
					CurrentState.Callback();
				Close(false);
			}).Execute();
		}

		public void OnUse()
		{
			ExecuteDiscarding();
		}

		public void OnBuyAndUse()
		{
			// The confirmation receives the Execute method of a purchase command that already has
			// its IfOk handler, so the purchase runs only when the confirmation invokes it.
			// Discarding follows only after a successful purchase of one item.
			AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(_price, new Action(new BuyBlackMarketItemCmd(ItemId, false, 1).IfOk(cmd =>
			{
				ExecuteDiscarding();
			}).Execute), null, null, null, null));
		}
		
		public void OnClose()
		{
			Close(false);
		}
	}
}
