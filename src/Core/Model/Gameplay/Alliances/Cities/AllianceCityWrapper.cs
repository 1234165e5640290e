/*
 * Keeps the client's copy of the alliance city current. Server-event handlers (creation, teleport,
 * upgrade, downgrade, resource and enemy-downgrade updates) write straight into the AllianceCity
 * location and Alliance.AllianceCityData through setters that shadow the read-only base, then
 * enqueue OnChanged. RefreshCity throttles LoadCity, which sends a GetAllianceCityCmd carrying the
 * known revision. On a non-null reply it merges the city under one edit guard, hands it to the
 * technology wrapper, recomputes per-owner troop power and updates buyables. Only one load runs at
 * a time because _cmd is set before execution and cleared when the command finishes.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations.World;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Alliances.Cities
{
	public class AllianceCityWrapper: AllianceCityWrapperReadonly
	{
		/// <summary>
		/// The load command in flight; while it is non-null LoadCity returns at once. Declared
		/// volatile so a write on one thread is seen by reads on others.
		/// </summary>
		private volatile IGameCmd _cmd;
		/// <summary>
		/// Tick count of the last load started by RefreshCity. It starts at int.MaxValue, so
		/// CheckTimeout's "current &gt;= stored" test fails unless the tick count is exactly
		/// int.MaxValue.
		/// </summary>
		private volatile int _allianceCityRefreshTimeMs = int.MaxValue;

		public AllianceCityWrapper(User user, UserWrapper userWrapper)
			: base(user, userWrapper) { }

		/// <summary>
		/// The cast throws InvalidCastException if the base Technology object is of another type.
		/// </summary>
		public new AllianceCityTechnologyWrapper Technology { get { return ((AllianceCityTechnologyWrapper)base.Technology); } }

		/// <summary>
		/// Each setter silently drops the write when there is no alliance city, so handlers can
		/// assign without checking again.
		/// </summary>
		public new long Revision { get { return base.Revision; } set { if (HasAllianceCity) this.AllianceCity.GameData.Revision = value; } }
		public new string Name { get { return base.Name; } set { if (HasAllianceCity) this.AllianceCity.GameData.Name = value; } }
		public new int Level { get { return base.Level; } set { if (HasAllianceCity) this.AllianceCity.GameData.AllianceCityData.Level = value; } }
		public new int HighestLevel { get { return base.HighestLevel; } set { if (HasAllianceCity) this.AllianceCity.GameData.AllianceCityData.HighestLevel = value; } }
		public new MapPos MapPos { get { return base.MapPos; } set { if (HasAllianceCity) this.AllianceCity.GameData.MapPos = value; } }
		public new DateTime? LastDowngradeTime { get { return base.LastDowngradeTime; } set { if (HasAllianceCity) this.AllianceCity.GameData.AllianceCityData.LastDowngradeTime = value; } }
		public new DateTime? UpgradeStartTime { get { return base.UpgradeStartTime; } set { if (HasAllianceCity) this.AllianceCity.GameData.AllianceCityData.UpgradeStartTime = value; } }
		public new DateTime? UpgradeFinishTime { get { return base.UpgradeFinishTime; } set { if (HasAllianceCity) this.AllianceCity.GameData.AllianceCityData.UpgradeFinishTime = value; } }
		public new DateTime? LastTeleportationTime { get { return base.LastTeleportationTime; } set { if (HasAllianceCity) this.AllianceCity.GameData.AllianceCityData.LastTeleportationTime = value; } }
		/// <summary>
		/// This setter and the one below write to Alliance.AllianceCityData rather than the city
		/// location, but they are still guarded by HasAllianceCity.
		/// </summary>
		public new bool IsAllianceCityUpgrading { get { return base.IsAllianceCityUpgrading; } set { if (HasAllianceCity) this.Alliance.AllianceCityData.AllianceCityUpgrading = value; } }
		public new Dictionary<int, int> EnemyDowngrades { get { return base.EnemyDowngrades; } set { if (HasAllianceCity) this.Alliance.AllianceCityData.EnemyDowngrades = value; } }

		/// <summary>
		/// Does nothing when there is no alliance, no city id, a load already running, or no
		/// location note for the id.
		/// </summary>
		public void LoadCity()
		{
			if (!HasAlliance)
				return;

			if (Id == null)
				return;

			if (_cmd != null)
				return;

			// Revision 0 is sent when no city data has been loaded yet.
			var revision = AllianceCity != null && AllianceCity.GameData != null	? AllianceCity.GameData.Revision : 0;

			// The location note supplies the segment id the command needs.
			var cityLocation = AppModel.LocationNotes[Id.Value];
			if (cityLocation == null)
				return;

			var getAllianceCityCmd = new GetAllianceCityCmd(UserAllianceData.AllianceId.Value, cityLocation.SegmentId, revision);

			// The IfFinished callback clears _cmd so that a later LoadCity can start a new
			// request.
			_cmd = getAllianceCityCmd
				.IfOk(cmd =>
					{
						var response = ((GetAllianceCityCmd)cmd).Response;
						var city = response.Dto;
						// A null Dto leaves the cached city untouched.
						if (city == null)
							return;
						// The order matters: CalculateTowerTroopsStats reads AllianceCity, so it
						// must run after the Update merge.
						using (UserEditGuard user = AppModel.EditUser())
						{
							user.Update(ref AllianceCity, city);
							Technology.SetCity(city);
							CalculateTowerTroopsStats();
							user.Buying.UpdateCityBuyables();
							OnChanged.Enqueue();
						}
					})
                .IfFinished(() => { _cmd = null; });

			_cmd.Execute();
		}

		/// <summary>
		/// Loads the city only when the alliance has one, the user's rank id is below 1000 and no
		/// city is cached. The timestamp is set only when a load is started. Example: a load at
		/// tick 100000 makes a call at 120000 return early (20000 &lt; 30000), while a call at
		/// 131000 proceeds.
		/// </summary>
		public void RefreshCity()
		{
			if (CheckCityUpdateTimeout())
				return;

			if (!HasAlliance)
				return;

			if (Alliance.AllianceCityData == null)
				return;

			var cityExist = Alliance.AllianceCityData.AllianceCityId != null;
			// A rank with a numeric value of 1000 or above does not count as a member here.
			var isAllianceMember = UserAllianceData.RankId != null && (int)UserAllianceData.RankId.Value < 1000;

			if (cityExist && isAllianceMember && !HasAllianceCity)
			{
				LoadCity();
				_allianceCityRefreshTimeMs = Environment.TickCount;
			}
		}

		private bool CheckCityUpdateTimeout()
		{
			int refreshTimeMs = _allianceCityRefreshTimeMs;
			return CheckTimeout(refreshTimeMs);
		}

		/// <summary>
		/// Returns true (skip) when the current tick is at or after the stored one and less than
		/// 30000 ms later. If the tick count has wrapped below the stored value, it returns false.
		/// int.MinValue is treated as "no timestamp".
		/// </summary>
		private bool CheckTimeout(int refreshTimeMs)
		{
			if (refreshTimeMs != int.MinValue)
			{
				int currentTimeMs = Environment.TickCount;
				if (currentTimeMs >= refreshTimeMs && currentTimeMs - refreshTimeMs < 30000)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Builds the city locally with revision 0, an empty unit list, the default level as both
		/// level and highest level, and empty technology and upgrade data.
		/// Alliance.AllianceCityData is replaced by an object that holds only the id. OnChanged
		/// fires only after the missing notes load successfully, or at once when nothing is
		/// missing.
		/// </summary>
		public void Created(long cityId, string name, MapPos pos)
		{
			if (!HasAlliance)
				return;

			var allianceId = UserAllianceData.AllianceId.Value;
			var time = AppModel.ServerTime.UtcNow;
			Alliance.AllianceCityData = new AllianceCityData { AllianceCityId = cityId };
			AllianceCity = new Location();
			AllianceCity.Id = cityId;
			AllianceCity.GameData = new LocationGameData();
			AllianceCity.GameData.Revision = 0;
			AllianceCity.GameData.NormalizationTime = time;
			AllianceCity.GameData.WorldData = new LocationWorldData { Units = new List<Unit>() };
			AllianceCity.GameData.MapPos = pos;
			AllianceCity.GameData.OccupantAllianceId = allianceId;
			AllianceCity.GameData.Name = name;
			AllianceCity.GameData.AllianceCityData = new LocationCityData
			{
				AllianceId = allianceId,
				TimeCreated = time,
				HighestLevel = StaticData.Current.AllianceCityData.DefaultCityLevel,
				Level = StaticData.Current.AllianceCityData.DefaultCityLevel,
				TechnologyData = new CityTechnologyData(),
				UpgradeResources = new Dictionary<int, AllianceResources>()
			};

			LoadNotes(() =>	OnChanged.Enqueue());
		}

		public void Teleported(MapPos pos, DateTime time)
		{
			if (!HasAllianceCity)
				return;

			LastTeleportationTime = time;
			MapPos = pos;
			// Moves the location note too, so map notes match the new position.
			AppModel.LocationNotes.UpdateMapPos(Id.Value, pos);
			OnChanged.Enqueue();
		}

		public void UpgradeStarted(DateTime upgradeStart, DateTime upgradeFinish)
		{
			if (!HasAllianceCity)
				return;

			UpgradeStartTime = upgradeStart;
			UpgradeFinishTime = upgradeFinish;
			IsAllianceCityUpgrading = true;
			OnChanged.Enqueue();
		}

		/// <summary>
		/// Example: with highest level 3, finishing at level 4 raises the highest level to 4 and
		/// clears EnemyDowngrades. Finishing at level 3 leaves both unchanged.
		/// </summary>
		public void UpgradeFinished(int level)
        {
            if (!HasAllianceCity)
                return;

            Level = level;
            UpgradeStartTime = null;
            UpgradeFinishTime = null;
            IsAllianceCityUpgrading = false;

            if (Level > HighestLevel)
            {
                HighestLevel = Level;
                EnemyDowngrades = null;
            }

            OnChanged.Enqueue();
        }

		/// <summary>
		/// The upgrade resources go back to the alliance. The log entry uses Level + 1, the level
		/// that was being reached: interrupted at level 2, it logs 3.
		/// </summary>
		public void UpgradeInterrupted(int level, AllianceResources upgradeResources)
		{
			if (!HasAllianceCity)
				return;

			Level = level;
			IsAllianceCityUpgrading = false;
			UpgradeStartTime = null;
			UpgradeFinishTime = null;

			Alliance.AllianceCityData
				.AddResources(upgradeResources)
				.LogCityCancelUpgrade(Level + 1);
			OnChanged.Enqueue();
		}

		public void Downgraded(int level, DateTime downgradeTime, AllianceResources downgradeResources)
		{
			if (!HasAllianceCity)
				return;

			// Captured before Level is overwritten, so the log records the level the city dropped
			// from.
			var preLevel = Level;
			Level = level;
			LastDowngradeTime = downgradeTime;
			Alliance.AllianceCityData
				.AddResources(downgradeResources)
				.LogCityDowngrading(preLevel);

			AppModel.LocationNotes.UpdateCityLevel(Id.Value, level);
			OnChanged.Enqueue();
		}

		public void ResourcesChanged(AllianceResources resources)
		{
			if (!HasAllianceCity)
				return;

			Alliance.AllianceCityData.Resources = resources;
			OnChanged.Enqueue();
		}

		/// <summary>
		/// Counts enemy downgrades per resulting level, creating the dictionary on first use. Two
		/// downgrades to level 2 give {2: 2}.
		/// </summary>
		public void EnemyDowngraded(int newLevel)
		{
			if (!HasAllianceCity)
				return;

			var downgrades = Alliance.AllianceCityData.EnemyDowngrades;
			if (downgrades == null)
				Alliance.AllianceCityData.EnemyDowngrades = downgrades = new Dictionary<int, int>();

			if (!downgrades.ContainsKey(newLevel))
				downgrades[newLevel] = 1;
			else
				downgrades[newLevel]++;

			OnChanged.Enqueue();
		}

		/// <summary>
		/// Gathers the user, alliance and location ids (the city plus occupied towers) that are not
		/// yet in the notes caches and fetches them with one GetNotesCmd. onOk runs only if that
		/// command succeeds, or immediately when nothing needs loading.
		/// </summary>
		private void LoadNotes(Action onOk)
		{
			var userIdsToLoad = User.Alliance.GetKnownUserIds().Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();
			var allianceIdsToLoad = User.Alliance.GetKnownAllianceIds().Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();
			var locationIdsToLoad = new List<long>();
			var occupiedTowerIds = User.Alliance.Towers.OccupiedTowerIds;
			if (Id != null)
				locationIdsToLoad.Add(Id.Value);
			if (occupiedTowerIds != null)
				locationIdsToLoad.AddRange(occupiedTowerIds);
			// Null, rather than an empty list, when there were no location candidates at all.
			var locationIds = (locationIdsToLoad.Count > 0) ? locationIdsToLoad.Where(locationId => !AppModel.LocationNotes.Contains(locationId)).ToList() : null;

			if (userIdsToLoad.Count > 0 || allianceIdsToLoad.Count > 0 || (locationIds != null && locationIds.Count > 0))
			{
				new GetNotesCmd(userIdsToLoad, allianceIdsToLoad, locationIds, false, true, true)
					.IfOk(cmd => onOk())
					.Execute();
			}
			else
			{
				onOk();
			}
		}

		/// <summary>
		/// Rebuilds CityUserTroopsStats from the city's units, keyed by owner user id.
		/// </summary>
		private void CalculateTowerTroopsStats()
		{
			if (!HasAllianceCity)
				return;

			CityUserTroopsStats = new Dictionary<long, AllianceUserTroopsStats>();
			var cityWorldData = AllianceCity.GameData.WorldData;
			if (cityWorldData == null || cityWorldData.Units == null || cityWorldData.Units.Count == 0)
				return;

			// Keeps only units whose TargetUserId is negative and whose StateInTargetSector is
			// set.
			var occupyingUnits = cityWorldData.Units.Where(u => u.TargetUserId < 0 && u.StateInTargetSector != null).ToList();
			if (occupyingUnits.Count == 0)
				return;

			// Stats were reset above, so a city without occupying units reports none.
			// The troops of one owner's several units are summed into one entry.
			var usersTroops = occupyingUnits.GroupBy(u => u.OwnerUserId).ToDictionary(g => g.Key, g => Troops.Troops.SumTroops(g.Select(u => u.TroopsPayload.Troops)));
			foreach (var userTroops in usersTroops)
				CityUserTroopsStats[userTroops.Key] = TroopsPowerBuilder.CalcTroopsPowerByGroup(userTroops.Value);
		}
	}
}
