/*
 * Queues troop production for one user in per-group factory queues. AddOrder fills the newest
 * order of the same type up to the maximum order size before it appends new orders. RemoveOrder
 * takes units back from the newest order in the group. Every order it changes or creates is pushed
 * to OnTroopsOrderChanged. Claiming and starting orders are not handled here, and those calls
 * throw NotSupportedException.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Dependencies.Logging;

namespace Assets.Core.Model.Gameplay.Troops
{
	public class TroopsOrderFactoryImpl : ITroopsFactoryImpl
	{
		private readonly UserGameData _gameData;
		private readonly TroopsWrapper _troops;

		public TroopsOrderFactoryImpl(User user, TroopsWrapper troops)
		{
			_gameData = user.GameData.MustBeUpdatable();
			_troops = troops;
		}

		/// <summary>
		/// Loops until the whole count is placed. Each pass adds at most enough to fill one order.
		/// Example with max 100: if the last order has the same type and holds 70, a request for 50
		/// adds 30 to that order, and the remaining 20 goes into the next pass.
		/// </summary>
		public void AddOrder(SceneObjectType sot, long count, DateTime time, out bool orderStarted)
		{
			var maxOrderSize = TroopsFactoryWrapperReadOnly.GetMaxOrderSize(sot);

			orderStarted = false;

			while (count > 0)
			{
				var lastOrder = _troops.Factory.GetLastOrder(sot.TroopsInfo.GroupId);

				long addCount;

				// Only an order of the same type that is still below the cap can be topped up. An
				// order of a different type, or a full one, forces a new order.
				if (lastOrder != null && lastOrder.TypeId == sot.Id && lastOrder.TotalCount < maxOrderSize)
				{
					addCount = Math.Min(maxOrderSize - lastOrder.TotalCount, count);
					lastOrder.TotalCount += addCount;
					lastOrder.PendingCount += addCount;

					_troops.Factory.OnTroopsOrderChanged.Enqueue(lastOrder);
				}
				else
				{
					addCount = Math.Min(maxOrderSize, count);

					var factory = _gameData.TroopsData.TroopsFactory;
					var item = new TroopsOrder(++factory.NextOrderId, sot.Id, addCount);

					// An empty group queue means the new order runs straight away, so only that
					// order gets a construction period and sets orderStarted. Orders added behind
					// an existing one wait in the queue.
					if (lastOrder == null)
					{
						_gameData.ConstructionData.SetConstructionPeriod(item, time, false);
						orderStarted = true;
					}

					_gameData.TroopsData.TroopsFactory.Orders.Add(item);
					_troops.Factory.OnTroopsOrderChanged.Enqueue(item);
				}

				count -= addCount;
			}
		}

		/// <summary>
		/// Takes units back from the newest order of the group, order by order. If the queue
		/// empties first, it stops without an error.
		/// </summary>
		public void RemoveOrder(SceneObjectType sot, long count)
		{
			while (count > 0)
			{
				var lastOrder = _troops.Factory.GetLastOrder(sot.TroopsInfo.GroupId);

				if (lastOrder == null)
				{
					break;
				}

				var totalCount = Math.Min(lastOrder.TotalCount, count);

				// Removal can only unwind a tail of the same type. Reaching an order of another
				// type raises a ClientLogicException.
				if (lastOrder.TypeId != sot.Id)
				{
					throw new ClientLogicException(
						"Can't remove order from factory /r/n Troops type id = {0} /r/n Count = {1}", sot.Id, count);
				}

				lastOrder.TotalCount -= totalCount;
				lastOrder.PendingCount -= totalCount;

				// An order whose count reaches zero is dropped from the queue, but it is still
				// enqueued so listeners see the change.
				if (lastOrder.TotalCount == 0)
				{
					_troops.Factory.Orders.Remove(lastOrder);
				}

				_troops.Factory.OnTroopsOrderChanged.Enqueue(lastOrder);
				count -= totalCount;
			}
		}

		public TroopsOrder ClaimOrder(long orderId)
		{
			throw new NotSupportedException();
		}

		public void UndoClaimOrder(TroopsOrder order)
		{
			throw new NotSupportedException();
		}

		public TroopsOrder StartNextOrder(TroopsGroupId groupId)
		{
			throw new NotSupportedException();
		}

		public void UndoStartNextOrder(TroopsOrder order)
		{
			throw new NotSupportedException();
		}
	}
}
