/*
 * Writable side of the alliance city technology wrapper. It records when a technology upgrade
 * starts and finishes, appends effective-level history items, binds the alliance city location and
 * sets the user's last processed history date. Lookups go through the base indexer, which returns
 * null when there is no alliance city, so each mutator then does nothing. UpgradeStarted,
 * UpgradeFinished and SetCity enqueue OnChanged; AddNewLevels does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Alliances.Cities
{
    public class AllianceCityTechnologyWrapper : AllianceCityTechnologyWrapperReadonly
    {

        public AllianceCityTechnologyWrapper(User user, UserWrapper userWrapper) : base(user, userWrapper)
        {
        }

        /// <summary>
        /// Hides the base read-only property to add a setter. The setter drops null values and any
        /// write made while there is no alliance, so the stored date can never be cleared through
        /// it.
        /// </summary>
        public new DateTime? LastHistoryProcessedDate
        {
            get { return base.LastHistoryProcessedDate; }
            set
            {
                if (HasAlliance && value != null)
                {
                    UserAllianceData.LastHistoryProcessedDate = value.Value;
                }
            }
        }

        /// <summary>
        /// The indexer can return an entry from the user's buying data when the city has no entry
        /// of that type. Such an entry gets its start and finish times here and is then added to
        /// the city's list below.
        /// </summary>
        public void UpgradeStarted(int techId, DateTime startTime, DateTime finishTime, int level)
        {
            AllianceCityTechnology technology = this[techId];

            if (technology == null)
            {
                return;
            }

            technology.ConstructionObjInfo.ConstructionStartTime = startTime;
            technology.ConstructionObjInfo.ConstructionFinishTime = finishTime;

            // The Technologies list is non-null here, because the indexer returns null when it is
            // missing. The TypeId check adds the entry only once, so repeated starts for the same
            // technology never duplicate it.
            if (AllianceCity.GameData.AllianceCityData.TechnologyData.Technologies.All(t => t.TypeId != techId))
            {
                AllianceCity.GameData.AllianceCityData.TechnologyData.Technologies.Add(technology);
            }

            OnChanged.Enqueue();
        }

        public void UpgradeFinished(int techId, int level)
        {
            AllianceCityTechnology technology = this[techId];

            if (technology == null)
            {
                return;
            }

            technology.ConstructionObjInfo.Level = level;

            // Clearing both times marks the construction as no longer running. The new level is
            // written first, so the entry never shows as idle at the old level.
            technology.ConstructionObjInfo.ConstructionStartTime = null;
            technology.ConstructionObjInfo.ConstructionFinishTime = null;

            OnChanged.Enqueue();
        }

        /// <summary>
        /// Creates the technology data and the history list when they are missing. It appends the
        /// item and then points EffectiveLevelsHistory at that same stored list, so
        /// GetEffectiveLevels reads the new item at once.
        /// </summary>
        public void AddNewLevels(EffectiveTechnologyLevelHistoryItem item)
        {
            if (!HasAllianceCity) return;

            LocationCityData cityData = AllianceCity.GameData.AllianceCityData;
            CityTechnologyData technologyData = cityData.TechnologyData ?? (cityData.TechnologyData = new CityTechnologyData());
            List<EffectiveTechnologyLevelHistoryItem> effectiveTechnologyLevelsHistory = technologyData.EffectiveTechnologyLevelsHistory ??
                (technologyData.EffectiveTechnologyLevelsHistory = new List<EffectiveTechnologyLevelHistoryItem>());

            effectiveTechnologyLevelsHistory.Add(item);

            UpdateEffectiveTechnologies(effectiveTechnologyLevelsHistory);
        }

        public void SetCity(Location city)
        {
            AllianceCity = city.MustBeUpdatable();

            // If the new city is not an alliance city or has no stored history,
            // EffectiveLevelsHistory keeps whatever list it held before.
            UpdateEffectiveTechnologies(AllianceCity);

            OnChanged.Enqueue();
        }

        private void UpdateEffectiveTechnologies(Location city)
        {
            if (city == null) return;
            if (!city.IsAllianceCity) return;

            CityTechnologyData technologyData = city.GameData.AllianceCityData.TechnologyData;
            if (technologyData?.EffectiveTechnologyLevelsHistory == null)
                return;

            UpdateEffectiveTechnologies(city.GameData.AllianceCityData.TechnologyData.EffectiveTechnologyLevelsHistory);
        }

        /// <summary>
        /// Stores the list reference itself, so later additions to the city's stored list show up
        /// here without another call.
        /// </summary>
        public void UpdateEffectiveTechnologies(List<EffectiveTechnologyLevelHistoryItem> historyItems)
        {
            EffectiveLevelsHistory = historyItems;
        }
    }
}
