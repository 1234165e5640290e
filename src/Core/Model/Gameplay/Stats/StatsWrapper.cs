/*
 * Keeps a player's running gameplay tallies by turning game events into counter changes on the
 * StatsData object held by the read-only base class. Finished buildings and technologies are
 * sorted into finished, upgraded, defensive or decor counts, and troop batches are split per type
 * and counted by both kind and group. Resources, reinforcements and caravans each adjust their own
 * totals. Each cancel method applies the same amount as its matching record method with the
 * opposite sign, so it takes off exactly what that call added.
 */
using System;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Misc.FreeGifts;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Stats
{
    public class StatsWrapper : StatsWrapperReadOnly
    {
        /// <summary>
        /// ProcessSocialAchievements runs once for each wrapper, only after the base constructor
        /// has finished.
        /// </summary>
        public StatsWrapper(User user) : base(user)
        {
            ProcessSocialAchievements();
        }

        /// <summary>
        /// Pass-through to StatsData, so setting it replaces the stored gift info directly.
        /// </summary>
        public FreeGiftsInfo FreeGifts
        {
            get { return StatsData.FreeGifts; }
            set { StatsData.FreeGifts = value; }            
        }

        public int PowderedInventoryItems
        {
            get { return StatsData.PowderedInventoryItems; }
            set { StatsData.PowderedInventoryItems = value; }
        }

        public void MinedResources(Resources res)
        {
            // check result values for negative and replace to zero & exceeding and replace to maxvalues
            res.Threshold(new Resources(), Resources.GetMaxValue());
            // Adds into the cumulative total rather than replacing it.
            StatsData.MinedResources.Add(res);
        }

        public void ObjectFinished(SceneObject sceneObject)
        {
            var level = sceneObject.Level;

            // Only completed objects count: level 0, or an object still under construction, throws
            // before any tally changes.
            if (level == 0 || sceneObject.InProgress)
                throw new InvalidOperationException("Object has zero level or is constructing");

            // isBuilding checks the object's own BuildingInfo, while isFunctional reads the flag
            // from its type's BuildingInfo.
            var isBuilding = sceneObject.BuildingInfo != null;
            var isFunctional = isBuilding && sceneObject.Type.BuildingInfo.IsFunctional;
            var isTechnology = sceneObject.TechnologyInfo != null;

            // An object carrying both infos passes this check and is tallied in both the building
            // block and the technology block below.
            if (!isTechnology && !isBuilding)
                throw new ArgumentException("Method could be called for buildings or technologies only", "sceneObject");

            var upgraded = level > 1;
            // Example: type 106 at level 2 is counted as newly finished, but at level 3 it counts
            // as an upgrade like any other object.
            if (level == 2)
            {
                // turret upgrade is considered new building finished
                if (sceneObject.TypeId == 106 ||
                    sceneObject.TypeId == 102 ||
                    sceneObject.TypeId == 104)
                    upgraded = false;
            }

            if (isBuilding)
            {
                if (isFunctional && !upgraded)
                    StatsData.FunctionalBuildingsFinished++;

                if (isFunctional)
                {
                    if (upgraded)
                        StatsData.FunctionalBuildingsUpgraded++;
                }
                else
                {
                    // Non-functional buildings are tallied on every call, upgrades included,
                    // because this branch has no upgraded check.
                    var buildingInfo = sceneObject.Type.BuildingInfo;
                    var defensiveKind = buildingInfo.DefensiveKind;

                    // A null DefensiveKind always lands in decor, even for ids in the turret
                    // lists, because those lists are only checked once a kind is set.
                    if (defensiveKind != null
                        && (defensiveKind == DefensiveKind.Gate
                            || defensiveKind == DefensiveKind.Wall
                            || defensiveKind == DefensiveKind.Tower
                            || defensiveKind == DefensiveKind.DefenseObjects
                            || defensiveKind == DefensiveKind.Robot
                            || BuildingTypeId.BuildingIdsTurrets.Contains(sceneObject.TypeId)
                            || BuildingTypeId.BuildingIdsMissileTurrets.Contains(sceneObject.TypeId)
                        ))
                        StatsData.DefensiveBuildingsFinished++;
                    else
                        StatsData.DecorBuildingsFinished++;
                }
            }

            if (isTechnology)
            {
                // Level 1 is a newly learned technology, and level 2 or above counts as an
                // upgrade.
                if (upgraded)
                    StatsData.TechnologiesUpgraded++;
                else
                    StatsData.TechnologiesLearned++;
            }
        }

        public void ReinforcementSent(Troops.Troops troops)
        {
            // Does nothing when StatsData is null.
            if (StatsData == null) 
                return;
            StatsData.ReinforcementTroopsSent += troops.Capacity();
        }

        /// <summary>
        /// Takes off Capacity(), the same amount that ReinforcementSent adds.
        /// </summary>
        public void ReinforcementCanceled(Troops.Troops troops)
        {
            StatsData.ReinforcementTroopsSent -= troops.Capacity();
        }

        public void TroopsBuilt(Troops.Troops troops)
        {
            // Each entry maps a troop type id to a count, and the static type supplies the kind
            // and group used for bucketing.
            foreach (var pair in troops.CountByType)
            {
                var type = StaticData.GetObjectType(pair.Key);
                TroopsBuilt(type, pair.Value);
            }
        }

        public void TroopsBuiltCanceled(Troops.Troops troops)
        {
            foreach (var pair in troops.CountByType)
            {
                var type = StaticData.GetObjectType(pair.Key);
                // Negating the count makes the shared overload subtract exactly what TroopsBuilt
                // added.
                TroopsBuilt(type, -pair.Value);
            }
        }

        public void CaravanSended()
        {
            StatsData.CaravansSent++;
        }

        public void CaravanCanceled()
        {
            // Reverses one CaravanSended.
            StatsData.CaravansSent--;
        }

        /// <summary>
        /// Each call updates two tallies, one picked by kind and one by group, so 3 attacking
        /// infantry add 3 to both AttackingTroopsBuilt and InfantryTroopsBuilt.
        /// </summary>
        public void TroopsBuilt(SceneObjectType type, long count)
        {
            switch (type.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    StatsData.AttackingTroopsBuilt += count;
                    break;
                case TroopsKindId.Defensive:
                    StatsData.DefensiveTroopsBuilt += count;
                    break;
                case TroopsKindId.Recon:
                    StatsData.ReconTroopsBuilt += count;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Each group and its numbered twin share one counter. A group not listed here throws
            // after the kind tally above has already been changed.
            switch (type.TroopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    StatsData.InfantryTroopsBuilt += count;
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    StatsData.ArtilleryTroopsBuilt += count;
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    StatsData.ArmouredTroopsBuilt += count;
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    StatsData.AerospaceTroopsBuilt += count;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
