/*
 * Drives one production queue block of the unit shop for a single troop group: the order in
 * progress, the waiting orders, the timers, and the gold prices for instant completion. Set stores
 * the group and title, then forces a resubscribe. Subscribe listens for order changes, troop
 * changes and normalization. Refresh re-reads the current order and the group's orders, rebuilds
 * the first item and the waiting list, then calls RefreshOnNormalized, which recomputes timers,
 * texts and boost prices. The boost and claim handlers run commands against the references and
 * prices cached by the last refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopQueueItemContext : RefreshableContext, ISettableContext<UnitShopQueueItemContext.State>
	{
		/// <summary>
		/// Input for Set: the troop group this block shows and the localization key for its title.
		/// </summary>
		public class State
		{
			public TroopsGroupId TroopsGroupId;
			public string NameKey;
		}

		public readonly UnitShopInnerQueueItemContext FirstItem = new UnitShopInnerQueueItemContext();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty FirstUnitTypeName = new StringProperty();
		public readonly StringProperty TotalTrainingTime = new StringProperty();
		public readonly StringProperty BoostCost = new StringProperty();
		public readonly StringProperty BoostAllCost = new StringProperty();
		public readonly StringProperty FirstUnitsCount = new StringProperty();
		public readonly StringProperty FirstUnitsTrainingTime = new StringProperty();
		public readonly StringProperty NextUnitTimeLeft = new StringProperty();

		public readonly BoolProperty ForceBoost = new BoolProperty();
		public readonly FloatProperty StartValue = new FloatProperty();
		public readonly FloatProperty LeftTime = new FloatProperty();
		public readonly BoolProperty IsActive = new BoolProperty();
		public readonly BoolProperty ProgressIsEmpty = new BoolProperty();
		public readonly ContextList<UnitShopInnerQueueItemContext> Queue = new ContextList<UnitShopInnerQueueItemContext>();
		public readonly BoolProperty IsNeededToTake = new BoolProperty();

		/// <summary>
		/// Reset on every Refresh to the group's current order. When it points to nothing, the
		/// block is inactive and both refresh methods stop early.
		/// </summary>
		protected UserRef<TroopsOrder> FirstOrderRef;
		/// <summary>
		/// Deferred LINQ projection over the order collection read in Refresh, so it is enumerated
		/// again each time the waiting list is built.
		/// </summary>
		protected IEnumerable<UserRef<TroopsOrder>> Orders;

		/// <summary>
		/// Prices cached by the last normalized refresh and passed to the mini bank check when a
		/// boost button is clicked. Either may be null, which is displayed as 0.
		/// </summary>
		private Resources _boostAllCost;
		private Resources _boostCost;

		public TroopsGroupId TroopsGroupId { get; private set; }

		public void Set(State state)
		{
			TroopsGroupId = state.TroopsGroupId;
			Name.SetLocalizedValue(state.NameKey);

			// A new group makes the earlier subscriptions and values stale, so the context is
			// marked dirty and resubscribed.
			MarkAsDirtyAndResubscribe();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
			Subscriber.Enable(user.Troops.OnTroopsChanged);
			Subscriber.EnableOnNormalized(user);
			// Evaluated only at subscribe time. With no time-boost items, MakeBoost goes straight
			// to the gold purchase instead of opening the boost form.
			ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user));
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			IsActive.Set(!FirstOrderRef.IsNull);

			if (FirstOrderRef.IsNull) return;
			
			var order = FirstOrderRef.Get(user);
			var orderTime = user.Troops.Factory.GetOrderTotalTimeLeft(order);
			// The timer counts as running only while more than one second is left. A missing or
			// shorter time shows the done text and marks the progress empty.
			var timerIsEnabled = orderTime.HasValue && orderTime.Value.TotalSeconds > 1;
			ProgressIsEmpty.Set(!timerIsEnabled);

			var timerUnitText = string.Empty;
			if (timerIsEnabled)
			{
				var timerUnitValue = order.ConstructionInfo.LeftTime;
				// The completed count (TotalCount - PendingCount) equals TotalCount - 1 exactly
				// when one unit is pending. In that case no next-unit text is set. Example: with
				// TotalCount 5 and PendingCount 1, 4 equals 4, so no text appears; with
				// PendingCount 3, 2 differs from 4, so the per-unit time is shown.
				if (timerUnitValue.HasValue && order.TotalCount - order.PendingCount != order.TotalCount - 1)
				{
					timerUnitText = Localizer.Instance.Localize("forms-unitShop-queueTab-nextTroopTimeLeft",
						order.ConstructionInfo.LeftTime.Value.GetDateTimeString(DateFormatModes.Short, true));
				}
				FirstUnitsTrainingTime.Set(orderTime.Value.GetDateTimeString(DateFormatModes.Full, true));
			}
			else
			{
				FirstUnitsTrainingTime.SetLocalizedValue("forms-unitShop-queueTab-done");
			}

			var orders = user.Troops.Factory.GetOrders(TroopsGroupId);
			_boostAllCost = user.Shop.GetInstantTroopsQueuePrice(orders);
			// The single-order price comes from FirstItem's order, which Refresh re-points
			// whenever the current order's id changes.
			_boostCost = user.Shop.GetInstantTroopsOrderPrice(FirstItem.OrderRef.Get(user));

			var totalTime = ConstructionViewModelInfo.GetTotalQeueueTime(user, orders);
			// A zero or negative total leaves the total-time label empty.
			if (totalTime.TotalSeconds > 0)
			{
				TotalTrainingTime.Set(totalTime.GetDateTimeString(DateFormatModes.ThreeValues, true));
			}
			else
			{
				TotalTrainingTime.Set(string.Empty);
			}

			NextUnitTimeLeft.Set(timerUnitText);
			// Only the gold part of each price is displayed, truncated to int.
			BoostAllCost.Set(_boostAllCost == null ? 0 : (int)_boostAllCost.GoldMoney);
			BoostCost.Set(_boostCost == null ? 0 : (int)_boostCost.GoldMoney);

			SetFirstUnitCount(user);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// The current order must be read first, because IsActive, the early return and the
			// first item all depend on it.
			FirstOrderRef.Set(user, user.Troops.Factory.GetCurrentOrder(TroopsGroupId));
			Orders = user.Troops.Factory.GetAllOrders(TroopsGroupId).Select(order => new UserRef<TroopsOrder>(user, order));
			var firstTroopsOrder = FirstOrderRef.Get(user);

			IsActive.Set(!FirstOrderRef.IsNull);
			if (FirstOrderRef.IsNull) return;

			// The first item is rebuilt only when it is empty or holds a different order id, so
			// progress on the same order does not recreate it.
			if (FirstItem.Type == null || FirstItem.OrderRef.IsNull || FirstItem.OrderRef.Get(user).Id != firstTroopsOrder.Id)
			{
				var troopsType = StaticData.GetObjectType(firstTroopsOrder.TypeId);
				FirstUnitTypeName.Set(troopsType.Name);

				var userTroopsOrderRef = new UserRef<TroopsOrder>(user, firstTroopsOrder);
				FirstItem.Set(user, userTroopsOrderRef);
			}

			var orderTotalProgress = user.Troops.Factory.GetOrderTotalProgress(firstTroopsOrder);
			var orderTotalTimeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(firstTroopsOrder);

			// If the group has a completed order, the start value is 100. Otherwise it is the
			// progress divided by 100 (40 gives 0.4), or 0 when progress is unknown.
			var startValue = user.Troops.Factory.GetCompleteOrder(TroopsGroupId) != null
				? 100f
				: orderTotalProgress == null ? 0 : orderTotalProgress.Value / 100f;
			StartValue.Set(startValue);
			// An unknown time left becomes positive infinity rather than 0.
			LeftTime.Set(orderTotalTimeLeft == null ? float.PositiveInfinity : (float)orderTotalTimeLeft.Value.TotalSeconds);

			// The waiting list leaves out the order in progress and the completed order that is
			// waiting to be claimed.
			Queue.Set(user, Orders.Where(@ref =>
			{
				var order = @ref.Get(user);
				return !order.ConstructionInfo.IsInProgress && user.Troops.Factory.GetCompleteOrder(TroopsGroupId) != order;
			}));
			IsNeededToTake.Set(user.Troops.Factory.GetCompleteOrder(TroopsGroupId) != null);

			// The texts and prices are recomputed from the state just read. The early return above
			// skips this step, so those labels keep their previous values.
			RefreshOnNormalized(user);
		}

		protected virtual void SetFirstUnitCount(UserReadGuard user)
		{
			var firstTroopsOrder = FirstOrderRef.Get(user);
			// Shows completed over total. For example, TotalCount 10 and PendingCount 3 give
			// "(7/10)".
			FirstUnitsCount.Set(string.Format("({0}/{1})", firstTroopsOrder.TotalCount - firstTroopsOrder.PendingCount,
				firstTroopsOrder.TotalCount));
		}

		/// <summary>
		/// Both handlers use the price cached at the last normalized refresh, not a newly computed
		/// one.
		/// </summary>
		public void OnBoostClick() { MakeBoost(_boostCost, new BuyTroopsOrderBoostCmd(FirstItem.OrderRef).Execute); }
		public void OnBoostAllClick() { MakeBoost(_boostAllCost, new BuyTroopsQueueBoostCmd(TroopsGroupId).Execute); }

		public void OnTakeDoneTroops()
		{
			UserRef<TroopsOrder> orderRef;
			// The completed order is looked up inside a short read scope and only a reference is
			// kept, so the claim command runs after the guard is disposed.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				orderRef = new UserRef<TroopsOrder>(user, user.Troops.Factory.GetCompleteOrder(TroopsGroupId));
			}

			if (orderRef.IsNull) return;

			// Once the claim finishes, the context is marked dirty so the next refresh re-reads
			// the group's orders.
			new ClaimTroopsPackCmd(orderRef).IfFinished(MarkAsDirty).Execute();
		}

		protected virtual void MakeBoost(Resources boostCost, Action onOkAction)
		{
			if (!AppModel.IsActive) return;

			// Without forced boosting, the boost form opens for FirstItem's order whichever button
			// was pressed, and boostCost and onOkAction are not used.
			if (!ForceBoost)
			{
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(FirstItem.OrderRef));
				return;
			}
			// With forced boosting, the mini bank helper checks the price and runs the command
			// through its OK callback.
			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
			{
				Price = boostCost,
				OnOkCallback = onOkAction,
			});
		}
	}
}
