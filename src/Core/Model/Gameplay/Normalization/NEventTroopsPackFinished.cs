/*
 * Finishes a troop pack order as a whole rather than unit by unit. A pending boost is applied
 * first, and if it does not reach the finish the order stays queued with shifted times. Once
 * finished, the order's times are cleared and it moves from Orders to CompletedOrders. It is
 * claimed, and the next order of its group started, only when a boost finished it or FinishAll is
 * set.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Normalization
{
	public class NEventTroopsPackFinished : NEvent
	{
		readonly TroopsOrder _order;

		public NEventTroopsPackFinished(TroopsOrder order, System.DateTime time)
			: base(time)
		{
			_order = order;
		}

		protected override void PostProcess(UserEditGuard user, System.DateTime fromTime)
		{
			var troopsType = StaticData.GetObjectType(_order.TypeId);
			bool showNotification = true;

			if (_order.ConstructionInfo.InstantFinish)
			{
				_order.ConstructionInfo.InstantFinish = false;
				showNotification = false;
			}

			bool finishBoost = false;
			if (_order.BoostNormalizationTime != null)
			{
				_order.BoostNormalizationTime = null;
				finishBoost = ProcessBoost(user, fromTime);

				RefreshLocalNotification(user, troopsType);

				if (!finishBoost)
				{
					user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
					return;
				}
			}

			_order.ConstructionInfo.ConstructionStartTime = null;
			_order.ConstructionInfo.ConstructionFinishTime = null;

			user.Troops.Factory.Orders.Remove(_order);
			user.Troops.Factory.CompletedOrders.Add(_order);

			if (finishBoost || _order.FinishAll)
			{
				user.Troops.Factory.ClaimOrder(_order.Id);
				user.Troops.Factory.StartNextOrder(troopsType.TroopsInfo.GroupId);
			}

			AppModel.LocalNotifications.CancelTroops((int)_order.Id);

			if (showNotification)
				user.Notifications.TrainingCompleted(_order, Time);

			user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
		}

		/// <summary>
		/// Both times move earlier by the whole boost before the comparison, so even a short boost
		/// advances the order. When the boost reaches timeToFinish the surplus is kept: a 5 min
		/// boost with 3 min left stores 2 min in BoostTime and returns true.
		/// </summary>
		private bool ProcessBoost(UserEditGuard user, System.DateTime fromTime)
		{
			var boost = _order.BoostTime.Value;
			_order.BoostTime = null;

			var timeToFinish = _order.ConstructionInfo.ConstructionFinishTime.Value - fromTime;

			_order.ConstructionInfo.ConstructionFinishTime -= boost;
			_order.ConstructionInfo.ConstructionStartTime -= boost;
			
			if (boost < timeToFinish)
				return false;

			boost -= timeToFinish;

			_order.BoostTime = boost;

			return true;
		}

		private void RefreshLocalNotification(UserEditGuard user, SceneObjectType sot)
		{
			var time = user.Normalization.Time + user.Troops.Factory.GetFirstOrderTotalTimeLeft(sot.TroopsInfo.GroupId).GetValueOrDefault();

			AppModel.LocalNotifications.CancelTroops((int)_order.Id);
			if (time > user.Normalization.Time)
                AppModel.LocalNotifications.ScheduleTroops((int)_order.Id, time);
		}
	}
}
