/*
 * Answers questions about one user's researched technologies, held in the TechnologyCenter list
 * from the user's game data. Each answer is computed by scanning that list against static object
 * types and their per-level technology info. Derived results include research in progress, army
 * and unit limits, dust and mining bonuses, hospital queue length and the frontier of unlearned
 * technologies. When a type has no researched entry, the indexer can fall back to the user's
 * buying object, and the level checks built on it use that fallback too. Changes go through the
 * derived writable wrapper, which raises OnChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Technologies
{
    public abstract class TechnologyWrapperReadOnly
    {
        protected readonly TechnologyCenter Data;
        protected UserWrapper User;

        /// <summary>
        /// Queue for change notifications; only the writable subclass enqueues on it, passing the
        /// added or removed object.
        /// </summary>
        public readonly UserEvent<SceneObject> OnChanged = new UserEvent<SceneObject>("Technologies.OnChanged");

        protected TechnologyWrapperReadOnly(User user, UserWrapper wrapper)
        {
            Data = user.GameData.TechnologyCenter.MustBeUpdatable();
            User = wrapper;
        }

        /// <summary>
        /// Looks up the researched entry for a type id; if there is none and a buying context
        /// exists, returns the buying object for that type instead.
        /// </summary>
        public SceneObject this[int typeId]
        {
            get
            {
                var technology = Data.ReasearchedTechnologies.FirstOrDefault(t => t.TypeId == typeId);
                if (technology == null && User.Buying != null)
                {
                    return User.Buying.GetBuyingObject(StaticData.GetObjectType(typeId));
                }
                return technology;
            }
        }

        public bool IsTechnologyInProgress()
        {
            return Data.ReasearchedTechnologies.Any(t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress);
        }

        public IEnumerable<SceneObject> Get()
        {
            return Data.ReasearchedTechnologies ?? Enumerable.Empty<SceneObject>();
        }

        public IEnumerable<SceneObject> TechnologiesInProgress
        {
            get
            {
                return Data.ReasearchedTechnologies.Where(t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress);
            }
        }

        /// <summary>
        /// First in-progress entry at any level. The next two split this by level: above zero
        /// counts as an upgrade, zero as a first discovery.
        /// </summary>
        public SceneObject ResearchingTechnology
        {
            get
            {
                return Data.ReasearchedTechnologies.FirstOrDefault(t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress);
            }
        }

        public SceneObject UpgradingTechnology
        {
            get
            {
                return Data.ReasearchedTechnologies.FirstOrDefault(t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress && t.ConstructionInfo.Level > 0);
            }
        }

        public SceneObject DiscoveringTechnology
        {
            get
            {
                return Data.ReasearchedTechnologies.FirstOrDefault(t => t.ConstructionInfo != null && t.ConstructionInfo.IsInProgress && t.ConstructionInfo.Level == 0);
            }
        }

        /// <summary>
        /// Each static type flagged as technology needs a researched entry whose Level equals its
        /// MaxLevel. A missing entry or a lower level gives false, and with no technology types at
        /// all the result is true.
        /// </summary>
        public bool AllTechnologiesResearched
        {
            get
            {
                foreach (var technology in StaticData.Current.SceneObjectTypes.Where(c => c.IsTechnology))
                {
                    var technologyToCheck = Data.ReasearchedTechnologies.Find(s => s.TypeId == technology.Id);
                    if (technologyToCheck == null)
                        return false;
                    if (technologyToCheck.MaxLevel != technologyToCheck.Level)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Goes through the indexer, so a buying object counts as well; the default asks for at
        /// least level 1.
        /// </summary>
        public bool HasActiveTechnology(int typeId, int level = 1)
        {
            var technology = this[typeId];
            if (technology == null)
                return false;
            return technology.Level >= level;
        }

        /// <summary>
        /// True only when the type has both technology and saleable info and at least one of its
        /// required objects has drawing info.
        /// </summary>
        public bool TechnologyRequiresDrawings(SceneObjectType objectType)
        {
            if (objectType.TechnologyInfo == null || objectType.SaleableInfo == null)
                return false;
            foreach (var required in objectType.SaleableInfo.RequiredObjects)
            {
                var saleableType = StaticData.GetObjectType(required.TypeId);
                if (saleableType.DrawingInfo != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds up the unit-count bonus of each technology at level 1 or above that has level data;
        /// technologies without a bonus at their current level are skipped.
        /// </summary>
        public MovingUnitCount GetMovingUnitCountLimit()
        {
            var result = new MovingUnitCount();
            foreach (var technology in Data.ReasearchedTechnologies)
            {
                var type = StaticData.GetObjectType(technology.TypeId);
                var level = technology.Level;
                if (level < 1 || type.TechnologyInfo.LevelInfos.Length == 0)
                    continue;
                var bonus = type.TechnologyInfo.GetLevelInfo(level).UnitCountLimitBonus;
                if (bonus == null)
                    continue;
                result.Add(bonus);
            }
            return result;
        }

        /// <summary>
        /// SingleLimit and CooperativeMineLimit are summed across technologies. EmitterLimits is
        /// copied with ToArray from the first non-null bonus, so the static data array is not
        /// changed, and later bonuses are added element by element. For example, {2,1} then {3,0}
        /// gives {5,1}.
        /// </summary>
        public ArmySize GetArmySizeLimit()
        {
            var result = new ArmySize();
            foreach (var technology in Data.ReasearchedTechnologies)
            {
                var type = StaticData.GetObjectType(technology.TypeId);
                var level = technology.Level;
                if (level < 1 || type.TechnologyInfo.LevelInfos.Length == 0)
                    continue;
                var bonus = type.TechnologyInfo.GetLevelInfo(level).ArmySizeLimitBonus;
                if (bonus == null)
                    continue;
                result.SingleLimit += bonus.SingleLimit;
                result.CooperativeMineLimit += bonus.CooperativeMineLimit;

                if (result.EmitterLimits == null)
                {
                    result.EmitterLimits = bonus.EmitterLimits != null ? bonus.EmitterLimits.ToArray() : null;
                }
                else
                {
                    for (int i = 0; i < result.EmitterLimits.Length; i++)
                    {
                        result.EmitterLimits[i] += bonus.EmitterLimits[i];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Starts at 1.0 and adds each technology's percent for the tier divided by 100. A tier
        /// missing from the dictionary leaves percent at 0. Bonuses of 10 and 5 give 1.15.
        /// </summary>
        public double GetDustBonusCoeff(int tier)
        {
            double coeff = 1.0;
            foreach (var technology in this.Get())
            {
                var levelInfo = technology.Type.TechnologyInfo;
                var level = technology.Level;
                if (levelInfo == null || level == 0 || levelInfo.LevelInfos.Length == 0)
                {
                    continue;
                }
                var info = technology.Type.TechnologyInfo.GetLevelInfo(level);
                if (info.InventoryDustBonus == null)
                    continue;
                double percent;
                info.InventoryDustBonus.TryGetValue(tier, out percent);
                coeff += percent / 100.0;
            }

            return coeff;
        }

        /// <summary>
        /// Returns 0 unless the note is a dynamic mine with a resource type and the mining-speed
        /// technology is researched above level 0. Otherwise it returns that level's per-hour speed
        /// for the mine's resource type.
        /// </summary>
        public double GetDynamicMineMiningSpeed(LocationNote note)
        {
            if (note == null || !note.IsDynamicMine)
                return 0;
            if (note.MineInfo.ResourceTypeId == null)
                return 0;
            var dynamicMineMiningType = StaticData.GetObjectType((int)TechnologyTypeId.TechIdDynamicMinesMiningSpeed);
            var technology = Data.ReasearchedTechnologies.FirstOrDefault(t => t.TypeId == (int)TechnologyTypeId.TechIdDynamicMinesMiningSpeed);
            if (technology == null || technology.Level == 0)
                return 0;
            var technologyLevelInfo = dynamicMineMiningType.TechnologyInfo.GetLevelInfo(technology.Level);
            return technologyLevelInfo.DynamicResourceMiningSpeedPerHour.FromType(note.MineInfo.ResourceTypeId.Value);
        }

        /// <summary>
        /// Falls back to the configured default hours when the hospital queue technology is absent,
        /// at level 0, or has no level data. Otherwise it uses the hours for its current level.
        /// </summary>
        public TimeSpan GetHospitalHealingQueueLimit()
        {
            var hospitalTechnology = Data.ReasearchedTechnologies.FirstOrDefault(t => t.TypeId == (int)TechnologyTypeId.TechIdHospitalHealingLimitQueue);
            if (hospitalTechnology == null)
                return TimeSpan.FromHours(StaticData.Current.ResurrectionData.HospitalHealingQueueHours);
            var technologyType = hospitalTechnology.Type.TechnologyInfo;
            var level = hospitalTechnology.Level;
            if (technologyType == null || level == 0 || technologyType.LevelInfos.Length == 0)
            {
                return TimeSpan.FromHours(StaticData.Current.ResurrectionData.HospitalHealingQueueHours);
            }
            var technologyLevelInfo = technologyType.GetLevelInfo(level);
            return TimeSpan.FromHours(technologyLevelInfo.HospitalHealingQueueHours);
        }

        /// <summary>
        /// Candidates are technology types not active at level 1 that need drawings. A candidate is
        /// kept only if no technology before it, found through the full recursive chain, is itself
        /// unlearned and drawing-bound, so only the nearest reachable ones remain.
        /// </summary>
        public SceneObjectType[] GetNearestUnlearnedTechnologiesWithDrawings()
        {
            var unlearnedTechnologies = new List<SceneObjectType>();
            //We're interested in:
            // - technology we can learn (it have drawings for this technology)
            // - and if preceding technologies have not active drawings, we can't get neared technologies 
            foreach (var technologyType in StaticData.Current.SceneObjectTypes.Where(
                t => t.TechnologyInfo != null && !HasActiveTechnology(t.Id, 1)
                     && TechnologyRequiresDrawings(t)))
            {
                var preceding = GetPrecedingTechnologies(technologyType);
                if (!preceding.Any(pt => !HasActiveTechnology(pt.Id, 1) && TechnologyRequiresDrawings(pt)))
                    unlearnedTechnologies.Add(technologyType);
            }
            return unlearnedTechnologies.ToArray();
        }

        /// <summary>
        /// Walks requirements depth first. If any level lists required objects, it reads level 0's
        /// list; otherwise it reads the type-wide list. Only required types with both technology
        /// and saleable info are added and followed, and a type reached by two paths appears twice.
        /// </summary>
        public List<SceneObjectType> GetPrecedingTechnologies(SceneObjectType sceneObjectType)
        {
            var res = new List<SceneObjectType>();
            var requiredList = !sceneObjectType.SaleableInfo.LevelInfos.All(li => li.RequiredObjects == null)
                ? sceneObjectType.SaleableInfo.LevelInfos[0].RequiredObjects
                : sceneObjectType.SaleableInfo.RequiredObjects;
            if (requiredList == null)
                return res;
            foreach (var required in requiredList)
            {
                var requiredObjType = StaticData.GetObjectType(required.TypeId);
                // check required cannot be upgraded because we are interested in direct dependencies (not upgrade levels)
                if (requiredObjType.TechnologyInfo != null && requiredObjType.SaleableInfo != null)
                {
                    //direct dependency by upgline
                    res.Add(requiredObjType);
                    //go further in depthtree
                    res.AddRange(GetPrecedingTechnologies(requiredObjType));
                }
            }
            return res;
        }

        /// <summary>
        /// Expects every in-progress technology to carry a finish time, since Value is read without
        /// a check.
        /// </summary>
        public List<DateTime> GetTechnologyFinishTimes()
        {
            return TechnologiesInProgress.Select(t => t.ConstructionInfo.ConstructionFinishTime.Value).ToList();
        }

        /// <summary>
        /// Picks the in-progress entry with the smallest remaining time.
        /// </summary>
        public SceneObject GetTheFastestResearchingTecnology()
        {
            return Data.ReasearchedTechnologies.Where(t => t.InProgress).FindMin(t => t.ConstructionInfo.LeftTime.Value);
        }

        /// <summary>
        /// Returns an Y coordinate of the last researched tech.
        /// </summary>
        public int LastResearchedTech()
        {
            // Maps each technology at level 1 or above to its entry in the technology tree layout.
            var maxAvailableTechs = Get().Where(t => t.Level >= 1)
                .Select(t => StaticData.Current.TechnologyTreeData.Find(tt => tt.TypeId == t.TypeId));
            int maxY = 0;
            foreach (var element in maxAvailableTechs)
            {
                // Keeps the largest row coordinate; a max Y of 7 returns 5, and a max Y of 1
                // returns 0.
                maxY = Math.Max(maxY, element.Y);
            }

            //Return 0 if no tech unlocked or Y of tech in the row above the biggest Y row
            return Math.Max(maxY - 2, 0);
        }
    }
}
