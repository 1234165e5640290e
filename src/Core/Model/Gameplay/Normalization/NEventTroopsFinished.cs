/*
 * Finishes troops from a training order. Without a boost it finishes one unit, or all pending
 * units when FinishAll is set. With a boost it finishes as many units as the boost covers; a boost
 * that does not reach the current finish only shifts the times and returns early. Finished units
 * leave PendingCount and join the factory. An emptied order is removed, the next order of its
 * group gets its period started, and its local notification is cancelled.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Normalization
{
	public class NEventTroopsFinished : NEvent
	{
		readonly TroopsOrder _order;

		public NEventTroopsFinished(TroopsOrder order, System.DateTime time)
			: base(time)
		{
			_order = order;
		}

		protected override void PostProcess(UserEditGuard user, System.DateTime fromTime)
		{
			var troopsType = StaticData.GetObjectType(_order.TypeId);
			bool showNotification = true;

			long amount;
			if (_order.ConstructionInfo.InstantFinish)
			{
				_order.ConstructionInfo.InstantFinish = false;
				showNotification = false;
			}

			if (_order.BoostNormalizationTime != null)
			{
				_order.BoostNormalizationTime = null;

				amount = ProcessBoost(user, fromTime);

				RefreshLocalNotification(user, troopsType);

				if (amount == 0)
				{
					user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
					return;
				}
			}
			else
			{
				// Starts the next unit's construction period at this event's time before the
				// finished amount is counted.
				user.ConstructionData.SetConstructionPeriod(_order, Time, false);
				amount = _order.FinishAll ? _order.PendingCount : 1;
			}

			_order.PendingCount -= amount;
			user.Troops.Factory.AddTroops(troopsType, amount);
			user.Stats.TroopsBuilt(troopsType, amount);
			
			QuestCompletionByTroops.TryComplete(user, (TroopsTypeId)troopsType.Id, amount);

			if (_order.PendingCount == 0)
			{
				user.Troops.Factory.Orders.Remove(_order);
                var nextInGroup = user.Troops.Factory.GetFirstOrder(troopsType.TroopsInfo.GroupId);
				if (nextInGroup != null)
					user.ConstructionData.SetConstructionPeriod(nextInGroup, Time, false);

				if (showNotification)
					user.Notifications.TrainingCompleted(_order, Time);

				AppModel.LocalNotifications.CancelTroops((int)_order.Id);
			}

			user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
		}

		/// <summary>
		/// Spends BoostTime. If it falls short of the current finish, both times move earlier and 0
		/// is returned. Otherwise it pays for the current unit, then whole periods while units
		/// remain. Example: period 10 min, boost 25, 3 min left, 5 pending leaves 22 after the
		/// first unit, then two more units, so amount is 3 with 2 min left and the next finish is
		/// fromTime + 8 min. If every pending unit is covered, the remainder stays in BoostTime.
		/// </summary>
		private long ProcessBoost(UserEditGuard user, System.DateTime fromTime)
		{
			var ticksPeriod = user.ConstructionData.GetConstructionTicks(_order);
			var period = new System.TimeSpan(ticksPeriod);

			var boost = _order.BoostTime.Value;
			_order.BoostTime = null;

			var timeToFinish = _order.ConstructionInfo.ConstructionFinishTime.Value - fromTime;
			if (boost < timeToFinish)
			{
				_order.ConstructionInfo.ConstructionFinishTime -= boost;
				_order.ConstructionInfo.ConstructionStartTime -= boost;
				return 0;
			}

			long amount = 1;
			boost -= timeToFinish;

			while (boost > period && _order.PendingCount > amount)
			{
				++amount;
				boost -= period;
			}

			if (_order.PendingCount == amount)
			{
				_order.BoostTime = boost;
				return amount;
			}

			_order.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(fromTime + (period - boost));
			_order.ConstructionInfo.ConstructionStartTime = Normalizer.NormalizeTime(_order.ConstructionInfo.ConstructionFinishTime.Value - period);

			return amount;
		}

		void RefreshLocalNotification(UserEditGuard user, SceneObjectType sot)
		{
			// A missing remaining time counts as zero, and then nothing is rescheduled after the
			// cancel.
			var time = user.Normalization.Time + user.Troops.Factory.GetFirstOrderTotalTimeLeft(sot.TroopsInfo.GroupId).GetValueOrDefault();

			AppModel.LocalNotifications.CancelTroops((int)_order.Id);
			if (time > user.Normalization.Time)
                AppModel.LocalNotifications.ScheduleTroops((int)_order.Id, time);
		}
	}
}
