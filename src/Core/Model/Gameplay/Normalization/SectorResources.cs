/*
 * Plain data holder for a sector's resource limits, hourly rates, building consumption and local
 * storage buildings, with no behaviour of its own.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Normalization
{
	public class SectorResources
	{
		public Resources Limit;
		public Resources MiningPerHour;
		public Resources RealPerHour;
		public Resources RealPerHourWithoutStorage;
		public Resources BuildingConsumption;
		public List<LocalStorageBuilding> LocalStorageBuildings;
	}	
}
