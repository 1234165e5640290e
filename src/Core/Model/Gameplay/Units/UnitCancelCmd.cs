/*
 * Cancels one of the user's own units while it moves forward, as a user edit command. Validate
 * checks the request, PreEdit applies the local change at once, Edit records stats and
 * notifications, and Undo reverts what PreEdit did. Units bound for a raid location or carrying a
 * bunker order are unloaded and removed immediately; others are only flagged as canceling. The
 * unit reference and the spent black market item stay on the instance between PreEdit and Undo.
 */
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Units
{
	public class UnitCancelCmd :
		UserEditCmd<UnitCancelCmd.Input, Void>
	{
		private UserRef<Unit> _unit;

		//nullable to implement local cancel on undo, not for input
		private UserBmiData _removedItem;

		public class Input
		{
			[JsonAttribute("i")]
			public long UnitId;

			[JsonAttribute("b")]
			public int? BlackMarketItemId;
		}

		/// <summary>
		/// The unit id is read once here under a read guard and stored as the command input under
		/// the name CancelUnit.
		/// </summary>
		public UnitCancelCmd(UserRef<Unit> unit, int? blackMarketItemId = null)
		{
			EventCategory = EventCategory.Units;
			_unit = unit;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				Init("CancelUnit", new Input { UnitId = unit.Get(user).UnitId, BlackMarketItemId = blackMarketItemId });
			}
		}

		/// <summary>
		/// Rejects a unit that is not owned by the user, one carrying both a trading and a trading
		/// offer payload, and one not moving forward. Without a black market item the cancel must
		/// come within CancelationPeriod of departure. With an item the period is ignored, but the
		/// user must hold at least one such item.
		/// </summary>
		protected override void Validate(UserReadGuard user, UnitCancelCmd.Input input)
		{
			var unit = user.Units.Get().SingleOrDefault(u => u.UnitId == input.UnitId && u.OwnerUserId == user.Id);
			if (unit == null)
				throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Unit not found");
			if (unit.TradingPayload != null && unit.TradingOfferPayload != null)
				throw new ClientLogicException(ErrorCode.Cancel_CouldNotCancelTradingOfferUnit, "Could not cancel trading offer unit");
			if (unit.StateMovingForward == null)
				throw new ClientLogicException(ErrorCode.Cancel_CouldCancelMovingForwardUnitOnly, "Could cancel moving forward unit only");
			var cancelationPeriod = AppModel.Settings.Features.Unit.CancelationPeriod;
			if (!input.BlackMarketItemId.HasValue && AppModel.ServerTime.UtcNow - unit.StateMovingForward.DepartureTime >= cancelationPeriod)
				throw new ClientLogicException(ErrorCode.Cancel_CancellationPeriodIsOver, "Cancelation period is over");
			if (input.BlackMarketItemId.HasValue &&
			    user.BlackMarket.GetItemsCount(input.BlackMarketItemId.Value) <= 0)
				throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Cannot find executer this item type");
		}

		protected override void PreEdit(UserEditGuard user, UnitCancelCmd.Input input)
		{
			var userUnit = _unit.Get(user);
			var troopsOrderBunker = userUnit.TroopsPayload != null && userUnit.TroopsPayload.Order == TroopsOrderId.Bunker;
			if (userUnit.TargetTypeId == MapObjectTypeId.RaidLocation || troopsOrderBunker)
			{
				//raid units are removed instantly
				var moveToBunker = user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserAutoMoveTroopsBunker);
				// With the auto-bunker effect active, troops go to the bunker unless the order was
				// already a bunker order, which unloads normally.
				if (moveToBunker && !troopsOrderBunker)
				{
					user.Units.UnloadToBunker(userUnit);
				}
				else
				{
					user.Units.Unload(userUnit);
				}
				user.Units.Remove(userUnit);

			}
			else
			{
				// Other units stay in the list and only get the Canceling flag.
				userUnit.StateMovingForward.Canceling = true;
				user.Units.OnUnitStateChanged.Enqueue(userUnit);
			}
			if (input.BlackMarketItemId.HasValue)
			{
				// The removed item is kept so Undo can give it back.
				_removedItem = user.BlackMarket.RemoveActiveItem(input.BlackMarketItemId.Value);
			}
		}

		protected override void Edit(UserEditGuard user, UnitCancelCmd.Input input, Void output)
		{
			var unit = _unit.Get(user);
			// Reinforcement stats count only reinforcements sent to a user, not to a location or a
			// raid location.
			if (unit.TargetTypeId != MapObjectTypeId.RaidLocation &&
			    unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Reinforcement &&
			    unit.TargetTypeId == MapObjectTypeId.UserOrLocation && !unit.TargetIsLocation)
			{
				user.Stats.ReinforcementCanceled(unit.TroopsPayload.Troops);
			}
			if (unit.TradingPayload != null)
			{
				user.Stats.CaravanCanceled();
			}
			// Shares the robbery-notification step with a full user refresh.
			EditOnFullUserRefresh(user, input, output);
			if (input != null && input.BlackMarketItemId.HasValue)
				user.Notifications.CancelUnitItemActivated();
		}

		protected override void EditOnFullUserRefresh(UserEditGuard user, UnitCancelCmd.Input input,
			Void output)
		{
			var unit = _unit.Get(user);
			// When no occupant unit remains at the robbery target, the robbery-available local
			// notification is cancelled.
			if (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Robbery && unit.TargetTypeId != MapObjectTypeId.RaidLocation)
			{
				if (user.Units.FindOccupantUnit(unit.TargetUserId) == null)
					AppModel.LocalNotifications.CancelRobberyAvailable();
			}
		}

		protected override bool Undo(UserEditGuard user, UnitCancelCmd.Input input)
		{
			var unit = _unit.Get(user);
			// Mirrors the PreEdit condition: removed units are loaded back and re-added, and
			// flagged ones lose the Canceling flag.
			if (unit.TargetTypeId == MapObjectTypeId.RaidLocation || (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker))
			{
				//raid units are removed instantly
				user.Units.Load(unit);
				user.Units.Add(unit);
			}
			else
			{
				unit.StateMovingForward.Canceling = false;
				user.Units.OnUnitStateChanged.Enqueue(unit);
			}

			if (_removedItem != null)
				user.BlackMarket.AddItem(_removedItem);

			return false; // command is not reusable because _unit reference is used in Edit/Undo
		}
	}
}
