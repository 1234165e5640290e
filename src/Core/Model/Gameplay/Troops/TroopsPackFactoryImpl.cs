/*
 * Manages troop production as fixed packs, where each order is built as one pack. AddOrder splits
 * a request into new packs capped by a size limit summed from the user's buildings, and it only
 * starts the first pack when the group has no pending or completed order. StartNextOrder and
 * StartOrder set the normalized start and finish times. ClaimOrder turns a completed pack into
 * troops, quest progress and stats, and UndoClaimOrder and UndoStartNextOrder reverse the factory
 * side of a claim or a start. Most changes are pushed to OnTroopsOrderChanged.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Troops
{
	public class TroopsPackFactoryImpl : ITroopsFactoryImpl
	{
		private static readonly ILog Log =
			LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly UserGameData _gameData;
		private readonly UserWrapper _user;

		public TroopsPackFactoryImpl(User user, UserWrapper userWrapper)
		{
			_gameData = user.GameData.MustBeUpdatable();
			_user = userWrapper;
		}

		/// <summary>
		/// Packs are never merged. Example with a limit of 40: a request for 100 creates packs of
		/// 40, 40 and 20.
		/// </summary>
		public void AddOrder(SceneObjectType sot, long count, DateTime time, out bool orderStarted)
		{
			var maxOrderSize = GetMaxOrderSize(sot);

			if (maxOrderSize <= 0)
			{
				throw new InvalidOperationException("Max size should be bigger than zero");
			}

			var counter = count;
			var factory = _gameData.TroopsData.TroopsFactory;
			var factoryWrapper = _user.Troops.Factory;

			orderStarted = false;

			// Checked once before the loop, so at most the first new pack is started. The rest
			// queue behind it.
			var canStartFirstOrder =
				!factoryWrapper.CompletedOrderExist(sot.TroopsInfo.GroupId) &&
				factoryWrapper.GetLastOrder(sot.TroopsInfo.GroupId) == null;

			while (counter > 0)
			{
				var addingCount = Math.Min(counter, maxOrderSize);

				var order = new TroopsOrder(
					++factory.NextOrderId,
					sot.Id,
					addingCount) { ConstructionInfo = new ConstructionObjInfo() };

				if (canStartFirstOrder)
				{
					StartOrder(order);
					orderStarted = true;

					canStartFirstOrder = false;
				}

				factoryWrapper.Orders.Add(order);
				counter -= addingCount;

				factoryWrapper.OnTroopsOrderChanged.Enqueue(order);
			}
		}

		/// <summary>
		/// Removes whole packs from the tail of the group and never splits them. If the last pack
		/// is bigger than what is left to remove, the counter goes negative, and that case is
		/// logged after the loop.
		/// </summary>
		public void RemoveOrder(SceneObjectType sot, long count)
		{
			var targetGroupId = sot.TroopsInfo.GroupId;
			var counter = count;

			while (counter > 0)
			{
				var result = _user.Troops.Factory.GetLastOrder(targetGroupId);

				if (result.TypeId != sot.Id)
				{
					throw new ClientLogicException(
						"Can't remove order from factory /r/n Troops type id = {0} /r/n Count = {1}", sot.Id, count);
				}

				_user.Troops.Factory.Orders.Remove(result);

				counter -= result.TotalCount;
				_user.Troops.Factory.OnTroopsOrderChanged.Enqueue(result);
			}

			if (counter < 0)
			{
				Log.Error("Removed more than need troops.");
			}
		}

		/// <summary>
		/// Looks the order up by id only among completed orders and throws Generic_ObjectNotFound
		/// if it is not there. The pack leaves CompletedOrders before its troops are added, counted
		/// for quests and recorded in stats.
		/// </summary>
		public TroopsOrder ClaimOrder(long orderId)
		{
			var completedOrderIndex =
				_user.Troops.Factory.CompletedOrders.FindIndex(o => o.Id == orderId);

			if (completedOrderIndex < 0)
			{
				throw new ClientLogicException(
					ErrorCode.Generic_ObjectNotFound, "Completed order not found");
			}

			var completedOrder = _user.Troops.Factory.CompletedOrders[completedOrderIndex];
			var orderObjectType = StaticData.GetObjectType(completedOrder.TypeId);

			_user.Troops.Factory.CompletedOrders.RemoveAt(completedOrderIndex);
			_user.Troops.Factory.AddTroops(orderObjectType, completedOrder.TotalCount);

			QuestCompletionByTroops.TryComplete(
				UserEditGuard.Current, (TroopsTypeId) orderObjectType.Id, completedOrder.TotalCount);

			_user.Stats.TroopsBuilt(orderObjectType, completedOrder.TotalCount);

			_user.Troops.Factory.OnTroopsOrderChanged.Enqueue(completedOrder);
			return completedOrder;
		}

		public void UndoClaimOrder(TroopsOrder order)
		{
			var type = StaticData.GetObjectType(order.TypeId);

			// Appends the order back to the completed list and takes its troops away again.
			_user.Troops.Factory.CompletedOrders.Add(order);
			_user.Troops.Factory.RemoveTroops(type, order.TotalCount);

			_user.Troops.Factory.OnTroopsOrderChanged.Enqueue(order);
		}

		public TroopsOrder StartNextOrder(TroopsGroupId groupId)
		{
			var firstOrder = _user.Troops.Factory.GetFirstOrder(groupId);

			if (firstOrder == null)
			{
				return null;
			}

			StartOrder(firstOrder);
			_user.Troops.Factory.OnTroopsOrderChanged.Enqueue(firstOrder);

			return firstOrder;
		}

		/// <summary>
		/// The start time must be set first, because GetPackFinishedTime reads
		/// ConstructionStartTime.Value and would throw if it were still null.
		/// </summary>
		private void StartOrder(TroopsOrder order)
		{
			order.ConstructionInfo.ConstructionStartTime =
				Normalizer.NormalizeTime(_gameData.NormalizationTime);

			order.ConstructionInfo.ConstructionFinishTime =
				Normalizer.NormalizeTime(GetPackFinishedTime(order));
		}

		/// <summary>
		/// The first unit takes the fast time when one exists, and every other unit takes one slot.
		/// Example: fast time 10s, slot 30s and 5 units give 10 + 4×30 = 130s. With no fast time,
		/// it is 5×30 = 150s.
		/// </summary>
		private DateTime GetPackFinishedTime(TroopsOrder order)
		{
			var constructionData = _gameData.ConstructionData;
			var slotTicks = constructionData.GetConstructionTicks(order, 0, true);
			var orderCount = order.TotalCount;
			var type = StaticData.GetObjectType(order.TypeId);
			var proTime = constructionData.GetFastTime(type);

			if (proTime > 0)
			{
				orderCount -= 1;
			}

			var finishedTicks = proTime + slotTicks * orderCount;

			return order.ConstructionInfo.ConstructionStartTime.Value +
				TimeSpan.FromTicks(finishedTicks);
		}

		public void UndoStartNextOrder(TroopsOrder order)
		{
			order.ConstructionInfo.ConstructionStartTime = null;
			order.ConstructionInfo.ConstructionFinishTime = null;
		}

		/// <summary>
		/// Sums the TroopsOrderSizeLimit entry for the group across every built building (level
		/// above 0) in the sector. Example: two buildings allowing 50 each give 100. With no entry
		/// the result is 0, and AddOrder rejects that.
		/// </summary>
		private long GetMaxOrderSize(SceneObjectType sot)
		{
			var groupId = (int) sot.TroopsInfo.GroupId;
			long result = 0;

			foreach (var sceneObject in _gameData.Sector.SectorScene.SceneObjects)
			{
				var info = sceneObject.Type.BuildingInfo;
				var level = sceneObject.Level;

				if (info == null || level == 0)
				{
					continue;
				}

				var levelInfo = info.GetLevelInfo(level);

				if (levelInfo == null || levelInfo.TroopsOrderSizeLimit == null)
				{
					continue;
				}

				long value;

				if (levelInfo.TroopsOrderSizeLimit.TryGetValue(groupId, out value))
				{
					result += value;
				}
			}

			return result;
		}
	}
}
