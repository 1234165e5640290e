/*
 * A compact, serializable snapshot of a map location. It holds position, name and occupancy, plus
 * optional mine, tower and city parts whose presence classifies the location. Update rebuilds the
 * snapshot from a full Location: it copies a few fields, derives the city's technology influence
 * from static data and keeps only active effects. The dynamic-mine helpers decide expiry from
 * remaining resources and an inactivity timeout read from settings and compared with server time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Static;
using Json;
using AllianceCityTechnology = Assets.Core.Model.Gameplay.Alliances.Cities.Data.AllianceCityTechnology;
using LocationCityData = Assets.Core.Model.Gameplay.Alliances.Cities.Data.LocationCityData;
using LocationMineData = Assets.Core.Model.Gameplay.Locations.Mines.LocationMineData;
using LocationTowerData = Assets.Core.Model.Gameplay.Locations.Towers.LocationTowerData;

namespace Assets.Core.Model.Gameplay.Locations.Notes {

    public class LocationNote : IMapObject, INote < long > {
        [JsonAttribute("v")]
        public long Revision;
        [JsonAttribute("m")]
        public Map.MapPos MapPos;
        [JsonAttribute("a")]
        public string  Name;
        [JsonAttribute("o")]
        public long?  OccupantUserId;
        [JsonAttribute("c")]
        public long?  OccupantAllianceId;
        [JsonAttribute("d")]
        public DateTime?  OccupationStartTime;
        [JsonAttribute("f")]
        public bool Finalized;
        [JsonAttribute("n")]
        public LocationNoteMineData MineInfo;
        [JsonAttribute("t")]
        public LocationNoteTowerData TowerInfo;
        [JsonAttribute("l")]
        public LocationNoteCityData CityInfo;
        [JsonAttribute("el")]
        public List <LightEffectItem> EffectItems;

        [JsonAttribute("i")]
        public long Id { get; set; }
        [JsonAttribute("g")]
        public int SegmentId { get; set; }
        [JsonAttribute("h")]
        public long Hash { get; set; }

        /// <summary>
        /// Built from Id on the first GetMapId call and reused afterwards.
        /// </summary>
        MapId _mapId;
        public MapId GetMapId() {
            return _mapId ?? (_mapId = new MapId(Id));
        }

        /// <summary>
        /// Each Is* flag tests one part independently, so more than one may be true for the same
        /// note.
        /// </summary>
        public bool IsMine {
            get {
                return MineInfo != null;
            }
        }

        public bool IsDynamicMine {
            get {
                return IsMine && MineInfo.IsDynamic;
            }
        }

        public bool IsTower {
            get {
                return TowerInfo != null;
            }
        }

        public bool IsCity {
            get {
                return CityInfo != null;
            }
        }

        /// <summary>
        /// Anything that is not a dynamic mine with positive Resources counts as expired, plain
        /// mines included. Example: Resources 5, FreeFrom 10:00, timeout 2 h, server time 12:00
        /// gives expired, because the check uses &lt;=.
        /// </summary>
        public bool IsExpiredDynamicMine() {
            if (!HasResourcesInDynamicMine()) {
                return true;
            }
            return IsFinalizedByInactivity();
        }

        private bool HasResourcesInDynamicMine() {
            return IsDynamicMine && MineInfo.Resources > 0;
        }

        private bool IsFinalizedByInactivity() {
            var inactivityTimeoutHours = AppModel.Settings.Features.DynamicMines.GetFreeMineInactivityTimeoutHours();
            // MineInfo is non-null here, since this is reached only after
            // HasResourcesInDynamicMine returned true.
            return MineInfo.FreeFrom.HasValue &&  MineInfo.FreeFrom.Value.AddHours(inactivityTimeoutHours) <= AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// Scalar fields are always overwritten, but MineInfo, TowerInfo, CityInfo and EffectItems
        /// are replaced only when the source has that part; otherwise their previous values stay.
        /// </summary>
        public void Update(Location location) {
            Id = location.Id;
            Revision = location.GameData.Revision;
            MapPos = location.GameData.MapPos;
            Name = location.GameData.Name;

            var locGameData = location.GameData;

            var mineData = location.GameData.MineData;
            if (mineData != null) {
                // LastCollectionTime is not carried into the note.
                MineInfo = new LocationNoteMineData {
                    TypeId = mineData.TypeId,
                    ResourceTotal = mineData.ResourceTotal,
                    MaxArtifactIssueCost = mineData.MaxArtifactIssueCost,
                    TimeFound = mineData.TimeFound,
                    TimeToLiveDays = mineData.TimeToLiveDays,
                    CollectedResourceLimit = mineData.CollectedResourceLimit,
                    CollectionTimeDelayHours = mineData.CollectionTimeDelayHours,
                    AttackersMinimalLevel = mineData.AttackersMinimalLevel,
                    AttackersMaximalLevel = mineData.AttackersMaximalLevel
                };
                var dynamicMineData = location.GameData.MineData.DynamicMineData;
                // FreeFrom and Resources are filled only when dynamic state exists.
                if (dynamicMineData != null) {
                    MineInfo.FreeFrom = dynamicMineData.FreeFrom;
                    MineInfo.Resources = dynamicMineData.Resources;
                }
            }

            var tower = location.GameData.TowerData;
            if (tower != null) {
                TowerInfo = new LocationNoteTowerData {
                    Level = tower.Level,
                    ConsumptionStartTime = tower.ConsumptionStartTime,
                    UpgradeFinishTime = tower.UpgradeFinishTime
                };
            }

            var cityData = location.GameData.AllianceCityData;
            if (cityData != null) {
                CityInfo = new LocationNoteCityData {
                    AllianceId = cityData.AllianceId,
                    TimeCreated = cityData.TimeCreated,
                    LastDowngradeTime = cityData.LastDowngradeTime,
                    Level = cityData.Level,
                    InfluenceByTechnologies = cityData.Level == 0 ? 0 : cityData.TechnologyData.Technologies
                    .Where(t => t.ConstructionObjInfo.Level > 0)
                    .Sum(t => StaticData.Current.AllianceCityData.GetTechnologyType(t.TypeId).LevelInfos[Math.Min(t.ConstructionObjInfo.Level - 1, cityData.Level - 1)].InfluenceBonus),
                    TournamentFlags = cityData.TournamentData == null ? null : cityData.TournamentData.TournamentFlags,
                    CooloffData = cityData.TournamentData == null ? null : cityData.TournamentData.CooloffData
                };
            }

            var effectData = locGameData.EffectData;
            // A new list is made whenever effect items exist, even if none are active, leaving it
            // empty.
            if (effectData != null && effectData.EffectItems != null) {
                EffectItems = new List <LightEffectItem> ();
                foreach (var it in effectData.EffectItems) {
                    if (it.ActiveState != null && it.ActiveState.StateOrderId == StateEffectOrderId.Active) {
                        EffectItems.Add(new LightEffectItem {
                            OwnerUserId = it.OwnerUserId,
                            TypeId = it.TypeId,
                            Power = it.ActiveState.Power,
                            Until = it.ActiveState.Until
                        });
                    }
                }
            }
            // Occupancy is copied unconditionally, so null clears a previous occupant.
            OccupantUserId = location.GameData.OccupantUserId;
            OccupantAllianceId = location.GameData.OccupantAllianceId;
            OccupationStartTime = location.GameData.OccupationStartTime;
        }
    }
}
