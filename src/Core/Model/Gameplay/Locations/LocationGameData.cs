/*
 * Holds a location's server state, each field bound to a short JSON key: finalization, revision,
 * position, name, occupant and per-kind sub-records.
 */
using System;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Locations.Mines;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Locations.World;
using Assets.Core.Model.Gameplay.Map;
using Json;

namespace Assets.Core.Model.Gameplay.Locations {
	public class LocationGameData {
		[Json("f")] public bool Finalized;
		[Json("g")] public DateTime? TimeFinalized;

		[Json("r")] public long Revision;
		[Json("t")] public DateTime NormalizationTime;

		[Json("m")] public MapPos MapPos;
		[Json("n")] public string Name;

		[Json("o")] public long? OccupantUserId;
		[Json("c")] public long? OccupantAllianceId;
		[Json("d")] public DateTime? OccupationStartTime;

		/// <summary>
		/// Location.IsMine checks this field for null.
		/// </summary>
		[Json("md")] public LocationMineData MineData;
		[Json("td")] public LocationTowerData TowerData;
		/// <summary>
		/// Location.IsAllianceCity checks this field for null.
		/// </summary>
		[Json("cd")] public LocationCityData AllianceCityData;
		[Json("wd")] public LocationWorldData WorldData;

		[Json("sd")] public LocationStatsData StatsData;

		[Json("ed")] public EffectData EffectData;
	}
}
