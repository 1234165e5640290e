/*
 * A lazily created singleton normalizer that reports the next timed event for external buildings.
 * It yields nothing while the external buildings feature is off. Finished construction is checked
 * before finished prize production, so a construction event wins whenever one is due. The time
 * argument is passed by reference, so the returned event carries the chosen building's finish
 * time.
 */
namespace Assets.Core.Model.Gameplay.ExternalSlots
{
	using Assets.Core.Model.Common.Collections;
	using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Assets.Core.Model.Gameplay.ExternalSlots.Normalization;
	using Assets.Core.Model.Gameplay.Normalization;
	using Assets.Core.Model.Gameplay.Users;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Normalizable for external slots.
	/// </summary>
	public class ExternalSlotsNormalizable : INormalizable
	{
		#region Singleton implementation

		private static readonly object SyncObj = new System.Object();

		private static ExternalSlotsNormalizable _instance;

		public static ExternalSlotsNormalizable Instance
		{
			get
			{
				// Double-checked locking: the outer check skips the lock once the instance exists,
				// and the inner check stops two threads from both creating it.
				if (_instance == null)
				{
					lock (SyncObj)
					{
						if (_instance == null)
						{
							_instance = new ExternalSlotsNormalizable();
						}
					}
				}

				return _instance;
			}
		}

		#endregion

		#region INormalizable members

		public INEvent GetNextEvent(UserEditGuard user, DateTime time)
		{
			bool externalBuildingsEnabled = AppModel.Settings.Features.ExternalSlots.BuildingsEnabled;
			if (!externalBuildingsEnabled)
			{
				return null;
			}

			// construction
			ExternalBuilding nextFinishedBuilding = GetNextFinishedBuilding(user, ref time);
			if (nextFinishedBuilding != null)
			{
				return new NEventExternalBuildingFinished(nextFinishedBuilding, time);
			}

			// producing bonuses
			nextFinishedBuilding = GetNextBuildingPrizeFinished(user, ref time);
			if (nextFinishedBuilding != null)
			{
				return new NEventExternalBuildingPrizeFinished(nextFinishedBuilding, time);
			}

			return null;
		}

		private ExternalBuilding GetNextFinishedBuilding(UserEditGuard user, ref DateTime time)
		{
			List<ExternalBuilding> buildings = user.ExternalBuildings.GetAllBuildings();
			if (buildings.IsNullOrEmpty())
			{
				return null;
			}

			ExternalBuilding building = null;

			foreach (ExternalBuilding b in buildings)
			{
				// Each match lowers time to its own finish, so the earliest due finish wins. With
				// time 10 and finishes 5, 3, 4, it picks 5, then 3, then skips 4, and returns the
				// building finishing at 3.
				if (b.ConstructionInfo.ConstructionFinishTime == null ||
					b.ConstructionInfo.ConstructionFinishTime != null && b.ConstructionInfo.ConstructionFinishTime > time)
				{
					continue;
				}

				building = b;
				time = b.ConstructionInfo.ConstructionFinishTime.Value;
			}

			return building;
		}

		private ExternalBuilding GetNextBuildingPrizeFinished(UserEditGuard user, ref DateTime time)
		{
			List<ExternalBuilding> buildings = user.ExternalBuildings.GetAllBuildings();
			if (buildings.IsNullOrEmpty())
			{
				return null;
			}

			ExternalBuilding building = null;
			// Requiring Level > 0 keeps the event's LevelInfos[level - 1] lookup in range.
			IEnumerable<ExternalBuilding> allBuidlings = buildings.Where(x => x.ConstructionInfo.Level > 0 && x.BonusConstructionInfo != null);
			foreach (ExternalBuilding b in allBuidlings)
			{
				if (b.BonusConstructionInfo.FinishTime == null ||
					b.BonusConstructionInfo.FinishTime != null && b.BonusConstructionInfo.FinishTime > time)
				{
					continue;
				}

				building = b;
				time = b.BonusConstructionInfo.FinishTime.Value;
			}

			return building;
		}
		
		#endregion
	}
}
