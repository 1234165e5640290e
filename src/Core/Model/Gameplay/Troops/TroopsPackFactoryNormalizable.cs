/*
 * Gives the normalization loop the next troop pack that has finished by a given time, as a
 * NEventTroopsPackFinished event, or null if none has.
 */
using System;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Troops
{
	public class TroopsPackFactoryNormalizable : INormalizable
	{
		public INEvent GetNextEvent(UserEditGuard user, DateTime time)
		{
			var finishedOrder = GetNextFinishedOrder(user, ref time);

			return finishedOrder != null
				? new NEventTroopsPackFinished(finishedOrder, time) : null;
		}

		private TroopsOrder GetNextFinishedOrder(UserEditGuard user, ref DateTime time)
		{
			TroopsOrder result = null;

			// Each match lowers time to its own finish time, so the loop ends on the earliest
			// finish. On a tie the later order in the list wins. A boost time, when set, replaces
			// the construction finish time.
			foreach (var order in user.Troops.Factory.Orders)
			{
				var finishTime =
					order.BoostNormalizationTime ?? order.ConstructionInfo.ConstructionFinishTime;

				if (finishTime == null || finishTime > time)
				{
					continue;
				}

				result = order;
				time = finishTime.Value;
			}

			return result;
		}
	}
}
