/*
 * Computes a user's troop figures from static troop data plus stacked percentage bonuses, and
 * exposes the stored troops, loss lists and healing list for reading. Most figures follow one
 * pattern: a "pure" value read from the type's level 1 info is multiplied by (1 + bonus / 100).
 * The bonus is a sum of percentage points from technologies, alliance achievements, VIP, gems,
 * inventory, effects, the alliance city, tactics and the sector. Power, capacity, consumption and
 * healing time for a whole Troops set are sums of these per-type values weighted by count.
 * Strategy helpers fill a support group from selected troops up to a capacity and total the bonus
 * it gives.
 */
namespace Assets.Core.Model.Gameplay.Units
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Core.Model.Common;
    using Assets.Core.Model.Common.Collections;
    using Assets.Core.Model.Common.Events;
    using Assets.Core.Model.Gameplay.Achievements;
    using Assets.Core.Model.Gameplay.Common;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Core.Model.Gameplay.Common.SceneObjects;
    using Assets.Core.Model.Gameplay.Locations;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Core.Model.Gameplay.Technologies;
    using Assets.Core.Model.Gameplay.Troops;
    using Assets.Core.Model.Gameplay.Units.Payloads;
    using Assets.Core.Model.Gameplay.Users;
    using Assets.Core.Model.Gameplay.Users.Data;

    public abstract class TroopsWrapperReadOnly
    {
        protected UserTroopsData TroopsData;

        protected TechnologyCenter TechnologyCenter;

        protected ConstructionData ConstructionData;

        protected UserWrapper User;

        /// <summary>
        /// Never assigned in this class, so Factory returns whatever a derived class stores here,
        /// or null if nothing does.
        /// </summary>
        protected TroopsFactoryWrapper FactoryWrapper;

        /// <summary>
        /// Public fields holding the event objects; nothing in this class raises them.
        /// </summary>
        public UserEvent OnTroopsChanged = new UserEvent("Troops.OnTroopsChanged");

        public UserEvent OnLossesChanged = new UserEvent("Troops.OnLoosesChanged");

        /// <summary>
        /// Takes the troop, technology and construction data from the passed User once and keeps
        /// them, so later calls read these objects. userWrapper is the source of every other bonus
        /// used below (Vip, Gem, Inventory, Effect, Alliance, Sector, Skills, Experience, Stats).
        /// </summary>
        protected TroopsWrapperReadOnly(User user, UserWrapper userWrapper)
        {
            this.TroopsData = user.GameData.TroopsData.MustBeUpdatable();
            this.TechnologyCenter = user.GameData.TechnologyCenter.MustBeUpdatable();
            this.ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
            this.User = userWrapper;
        }

        /// <summary>
        /// Only the troops held in TroopsData; troops away in units are not included, and
        /// GetPureTroopsConsumption adds those separately.
        /// </summary>
        public Troops Get()
        {
            return this.TroopsData.Troops;
        }

        public TroopsFactoryWrapperReadOnly Factory
        {
            get
            {
                return this.FactoryWrapper;
            }
        }

        /// <summary>
        /// Returns the stored list itself, which may be null; SumLosses and
        /// GetTotalTroopsLossesCount both treat null as empty.
        /// </summary>
        public List<TroopsLosses> Losses
        {
            get
            {
                return this.TroopsData.TroopsLosses;
            }
        }

        public List<TroopsLosses> FreeLosses
        {
            get
            {
                return this.TroopsData.FreeTroopsLosses;
            }
        }

        public List<TroopsLosses> MassacreTroopsLosses
        {
            get
            {
                return this.TroopsData.MassacreTroopsLosses;
            }
        }

        public List<TroopsHealing> Healing
        {
            get
            {
                return this.TroopsData.HealingTroops;
            }
        }

        /// <summary>
        /// Totals every entry of Losses into a new Troops, so an empty or null list yields an empty
        /// Troops rather than null.
        /// </summary>
        public Troops LossesTroops
        {
            get
            {
                return TroopsWrapperReadOnly.SumLosses(this.Losses);
            }
        }

        public Troops FreeLossesTroops
        {
            get
            {
                return TroopsWrapperReadOnly.SumLosses(this.FreeLosses);
            }
        }

        public bool IsMassacreLoosesEmpty
        {
            get { return this.MassacreTroopsLosses.IsNullOrEmpty(); }
        }

        /// <summary>
        /// The latest expiration among the losses, or null when there are none.
        /// </summary>
        public DateTime? GetReviveMaxExripationTime(List<TroopsLosses> losses)
        {
            return losses.IsNullOrEmpty() ? (DateTime?) null : losses.Max(l => l.ExpirationDate);
        }

        public Troops MassacreTroopsLossesTroops
        {
            get
            {
                return TroopsWrapperReadOnly.SumLosses(this.MassacreTroopsLosses);
            }
        }

        /// <summary>
        /// Accumulates each entry's Losses into a fresh Troops; null input skips the loop and
        /// returns that empty Troops.
        /// </summary>
        private static Troops SumLosses(IEnumerable<TroopsLosses> troopsLosses)
        {
            var lossesTroops = new Troops();
            if (troopsLosses != null)
            {
                foreach (var losses in troopsLosses)
                {
                    lossesTroops.AddTroops(losses.Losses);
                }
            }

            return lossesTroops;
        }

        /// <summary>
        /// Example: a pure attack of 50 with a bonus of 20 gives (1 + 0.2) * 50 = 60; a negative
        /// bonus lowers the result in the same way.
        /// </summary>
        public double GetAttackPower(SceneObjectType troopType)
        {
            var pureAttackPower = this.GetPureAttackPower(troopType);
            var attackPowerBonus = this.GetAttackPowerBonus(troopType);
            var attackPower = (1 + (attackPowerBonus / 100.0)) * pureAttackPower;
            return attackPower;
        }

        /// <summary>
        /// All nine sources are added as percentage points, none multiplied together, so 10 from
        /// technologies and 5 from VIP give 15, not 15.5.
        /// </summary>
        public double GetAttackPowerBonus(SceneObjectType troopType)
        {
            var technologies = this.GetTechnologiesAttackBonus(troopType.Id);
            var allianceAchievementBonus = this.GetAllianceAchievementAttackBonus();
            var vipBonus = this.User.Vip.GetAttackBonus();
            var gemsBonus = this.User.Gem.GetTroopsBonusAttack(troopType);
            var inventoryBonus = this.User.Inventory.GetAttackPowerBonus(troopType.Id);
            var effectBonus = this.User.Effect.GetAttackPowerBonus();
            var cityBonus = this.User.Alliance.City.Technology.GetAttackBonuses(troopType);
            var tacticsBonus = this.User.Alliance.Tactics.GetAttackBonus(troopType);
            var reactorBonus = this.User.Sector.GetTroopsAttackBonus(troopType.Id);

            var bonus = technologies + allianceAchievementBonus + vipBonus
                        + gemsBonus + inventoryBonus + effectBonus + cityBonus + tacticsBonus + reactorBonus;

            return bonus;
        }
    
        /// <summary>
        /// Computes the bonused defence against each group listed in the level 0 battle parameters
        /// and returns their plain mean; defences of 30 and 50 give 40. Each group's bonus uses
        /// that group's gem bonus and no tower bonus.
        /// </summary>
        public double GetAverageDefenderPower(SceneObjectType troopType)
        {
            var groups = troopType.TroopsInfo.LevelInfos[0].BattleParameters.Defense;
            double defence = 0;
            var n = groups.Count;
            for (int i = 0; i < n; i++)
            {
                defence += this.GetDefenderPower(troopType, groups[i].TroopsGroupId);
            }

            var average = defence / n;

            return average;
        }
        
        /// <summary>
        /// Same averaging as the overload above, but each group's bonus also includes the tower
        /// defence bonus for the given location.
        /// </summary>
        public double GetAverageDefenderPower(SceneObjectType troopType, Location tower)
        {
            var groups = troopType.TroopsInfo.LevelInfos[0].BattleParameters.Defense;
            double defence = 0;
            var n = groups.Count;
            for (int i = 0; i < n; i++)
            {
                defence += this.GetDefenderPower(troopType, groups[i].TroopsGroupId, tower);
            }

            var average = defence / n;

            return average;
        }
        
        /// <summary>
        /// The result is a count-weighted total, not divided by the troop count: 2 troops of a type
        /// averaging 10 plus 3 of a type averaging 20 give 2 * 10 + 3 * 20 = 80. Each type uses the
        /// tower-free overload.
        /// </summary>
        public double GetAverageDefenderPower(Troops troops)
        {
            var average = 0d;
            foreach (var troop in troops.CountByType)
            {
                var troopType = troop.Key;
                var troopCount = troop.Value;
                var troopObjectType = StaticData.GetObjectType(troopType);
                average += this.GetAverageDefenderPower(troopObjectType) * troopCount;
            }

            return average;
        }

        /// <summary>
        /// Pure defence against the group comes from level 1 info; the bonus includes the gem bonus
        /// for that group but no tower bonus.
        /// </summary>
        public double GetDefenderPower(SceneObjectType troopType, TroopsGroupId groupId)
        {
            var pureDefenderPower = this.GetPureDefenderPower(troopType, groupId);
            var defenderPowerBonus = this.GetDefenderPowerBonus(troopType, groupId);
            var defenderPower = (1 + (defenderPowerBonus / 100.0)) * pureDefenderPower;
            return defenderPower;
        }

        /// <summary>
        /// Tower variant: the tower's defence bonus for this type is added to the percent before
        /// scaling the pure value.
        /// </summary>
        public double GetDefenderPower(SceneObjectType troopType, TroopsGroupId groupId, Location tower)
        {
            var pureDefenderPower = this.GetPureDefenderPower(troopType, groupId);
            var defenderPowerBonus = this.GetDefenderPowerBonus(troopType, groupId, tower);
            var defenderPower = (1 + (defenderPowerBonus / 100.0)) * pureDefenderPower;
            return defenderPower;
        }

        /// <summary>
        /// Uses the gem's average defence bonus instead of a per-group one, and passes a tower
        /// bonus of 0.
        /// </summary>
        public double GetAverageDefenderPowerBonus(SceneObjectType troopType)
        {
            var gemBonus = this.User.Gem.GetTroopsBonusDefenceAverage(troopType);
            return this.GetDefenderPowerBonus(troopType, gemBonus, 0);
        }

        public double GetAverageDefenderPowerBonus(SceneObjectType troopType, Location tower)
        {
            var gemBonus = this.User.Gem.GetTroopsBonusDefenceAverage(troopType);
            var towerBonus = this.User.Locations.GetTowerDefenceBonus(tower, troopType);
            return this.GetDefenderPowerBonus(troopType, gemBonus, towerBonus);
        }

        public double GetDefenderPowerBonus(SceneObjectType troopType, TroopsGroupId groupId)
        {
            var gemBonus = this.User.Gem.GetTroopsBonusDefence(troopType, groupId);
            return this.GetDefenderPowerBonus(troopType, gemBonus, 0);
        }

        public double GetDefenderPowerBonus(SceneObjectType troopType, TroopsGroupId groupId, Location tower)
        {
            var gemBonus = this.User.Gem.GetTroopsBonusDefence(troopType, groupId);
            var towerBonus = this.User.Locations.GetTowerDefenceBonus(tower, troopType);
            return this.GetDefenderPowerBonus(troopType, gemBonus, towerBonus);
        }

        /// <summary>
        /// Shared sum behind every defence bonus overload: callers choose the gem and tower parts,
        /// and the remaining sources (technologies, alliance achievements, VIP, inventory, effects,
        /// city, tactics, sector) are the same for every caller. All parts are plain percentage
        /// points added together.
        /// </summary>
        private double GetDefenderPowerBonus(SceneObjectType troopType, double gemBonus, double towerBonus)
        {
            var technologies = this.GetTechnologiesDefenceBonus(troopType.Id);
            var allianceAchievementBonus = this.GetAllianceAchievementDefenceBonus();
            var vipBonus = this.User.Vip.GetDeffenseBonus();

            var inventoryBonus = this.User.Inventory.GetDefensePowerBonus(troopType.Id);
            var effectBonus = this.User.Effect.GetDefensePowerBonus();
            var cityBonus = this.User.Alliance.City.Technology.GetDefenceBonus(troopType);
            var tacticsBonus = this.User.Alliance.Tactics.GetDefenceBonus(troopType);
            var reactorBonus = this.User.Sector.GetTroopsDefenceBonus(troopType.Id);

            var bonus = technologies + allianceAchievementBonus + vipBonus
                        + inventoryBonus + effectBonus + cityBonus + gemBonus + tacticsBonus + towerBonus + reactorBonus;

            return bonus;
        }

        /// <summary>
        /// Non-recon types return 0 before any bonus is fetched, so an attacking or defensive type
        /// never has recon power.
        /// </summary>
        public double GetReconPower(SceneObjectType troopType)
        {
            if (troopType.TroopsInfo.KindId != TroopsKindId.Recon)
            {
                return 0;
            }

            var pureReconPower = this.GetPureReconPower(troopType);
            var reconPowerBonus = this.GetReconPowerBonus(troopType);
            var reconPower = (1 + (reconPowerBonus / 100.0)) * pureReconPower;
            return reconPower;
        }

        /// <summary>
        /// Uses the same attack-side sources as GetAttackPowerBonus, except that the tactics attack
        /// bonus is left out when the type is a troop with Id 91.
        /// </summary>
        public double GetReconPowerBonus(SceneObjectType troopType)
        {
            var ender = troopType.IsTroop && troopType.Id == 91;

            var technologies = this.GetTechnologiesAttackBonus(troopType.Id);
            var allianceAchievementBonus = this.GetAllianceAchievementAttackBonus();
            var vipBonus = this.User.Vip.GetAttackBonus();
            var gemsBonus = this.User.Gem.GetTroopsBonusAttack(troopType);
            var inventoryBonus = this.User.Inventory.GetAttackPowerBonus(troopType.Id);
            var effectBonus = this.User.Effect.GetAttackPowerBonus();
            var cityBonus = this.User.Alliance.City.Technology.GetAttackBonuses(troopType);
            var reactorBonus = this.User.Sector.GetTroopsAttackBonus(troopType.Id);
            var tacticsBonus = !ender ? this.User.Alliance.Tactics.GetAttackBonus(troopType) : 0;

            var bonus = technologies + allianceAchievementBonus + vipBonus 
                        + gemsBonus + inventoryBonus + effectBonus + cityBonus + tacticsBonus + reactorBonus;

            return bonus;
        }

        /// <summary>
        /// isDynamicMine only switches which VIP speed bonus is used. Example: a pure speed of 4
        /// with a bonus of 25 gives 1.25 * 4 = 5.
        /// </summary>
        public double GetSpeed(SceneObjectType troopType, bool isDynamicMine = false)
        {
            var pureSpeed = this.GetPureSpeed(troopType);
            var bonus = this.GetSpeedBonus(troopType, isDynamicMine);
            var speed = (1 + (bonus / 100.0)) * pureSpeed;
            return speed;
        }

        public double GetSpeedBonus(SceneObjectType troopType, bool isDynamicMine)
        {
            var technologies = this.GetTechnologiesSpeedBonus(troopType.Id);
            var skillBonus = this.User.Skills.GetTroopsSpeedBonus(troopType.Id);
            var vipBonus = !isDynamicMine ? this.User.Vip.GetSpeedBonus() : this.User.Vip.GetDynamicMineSpeedBonus();
            var effectBonus = this.User.Effect.GetSpeedBonus();
            var cityBonus = this.User.Alliance.City.Technology.GetSpeedBonusPercent();
            var tacticsBonus = this.User.Alliance.Tactics.GetMoveSpeedBonus(troopType);
            var reactorBonus = this.User.Sector.GetTroopsSpeedBonus(troopType.Id);
            var bonus = technologies + skillBonus + vipBonus + effectBonus + cityBonus + tacticsBonus + reactorBonus;
            return bonus;
        }

        /// <summary>
        /// The bonuses are not simply added. The level and gem percents are summed first. Then the
        /// money boost and after it the city bonus each take their percent of what remains up to
        /// 100; the boost counts only when the feature is on and the active boost has type
        /// ResourcesConsumptionMoney. Example: level 10 + gem 10 = 20; a boost of 50 gives 20 + 80
        /// * 0.5 = 60; city 10 gives 60 + 40 * 0.1 = 64. Each group value from
        /// GetConsumptionBonusByGroups is then multiplied by 64.
        /// </summary>
        public Dictionary<int, double> GetConsumptionBonus()
        {
            var cityBonus = this.User.Alliance.City.Technology.GetResourcesConsumptionBonusPercent();
            var levelBonus = this.User.Experience.GetResourcesConsumptionBonus();
            var gemBonus = this.ConstructionData.ConsumptionBonusPercent;

            var bonus = levelBonus + gemBonus;

            double boostBonus = 0;
            if (AppModel.Settings.Features.ConsumptionBoostsEnabled)
            {
                var consumptionBoost = this.ConstructionData.GetActiveConsumptionBonusBoost();
                boostBonus = consumptionBoost == null || consumptionBoost.TypeId != BoostTypeId.ResourcesConsumptionMoney
                             ? 0
                             : consumptionBoost.BoostPercentage;
            }

            // Together with the next step this equals 100 - (100 - bonus) * (1 - boost / 100) * (1
            // - city / 100), so the order of the two steps does not change the result.
            bonus += (100 - bonus) * boostBonus / 100;

            bonus += (100 - bonus) * cityBonus / 100;

            return this.GetConsumptionBonusByGroups().ToDictionary(x => x.Key, y => y.Value * bonus);
        }

        /// <summary>
        /// Maps troop group id to the value of the first troop type met for that group in
        /// TroopsConsumptionBonuses; later types of the same group are ignored, so with several
        /// types per group the result follows the dictionary's enumeration order. Unknown types and
        /// types without TroopsInfo are skipped, and a null source gives an empty dictionary.
        /// </summary>
        public Dictionary<int, double> GetConsumptionBonusByGroups()
        {
            var consumptionBonusByTroopGroupId = new Dictionary<int, double>();
            if (this.ConstructionData.TroopsConsumptionBonuses != null)
            {
                foreach (var consumptionBonusByTroopId in this.ConstructionData.TroopsConsumptionBonuses)
                {
                    // Получить соответствующую ему группу
                    var troopType = StaticData.GetObjectType(consumptionBonusByTroopId.Key);
                    if (troopType == null || troopType.TroopsInfo == null)
                    {
                        continue;
                    }

                    int troopGroupId = (int)troopType.TroopsInfo.GroupId;

                    // Добавить бонусы в список по группам войск, если его нет
                    if (!consumptionBonusByTroopGroupId.ContainsKey(troopGroupId))
                    {
                        consumptionBonusByTroopGroupId.Add(troopGroupId, consumptionBonusByTroopId.Value);
                    }
                }
            }

            return consumptionBonusByTroopGroupId;
        }

        /// <summary>
        /// The capacity bonus here is only the VIP capacity bonus. Example: a pure capacity of 100
        /// with 20 percent gives 120.
        /// </summary>
        public double GetResourcesCapacity(SceneObjectType troopType)
        {
            var pureResourcesCapacity = this.GetPureResourcesCapacity(troopType);
            var resourcesCapacityBonus = this.GetResourcesCapacityBonus();
            var resourcesCapacity = (1 + (resourcesCapacityBonus / 100.0)) * pureResourcesCapacity;
            return resourcesCapacity;
        }

        public double GetResourcesCapacityBonus()
        {
            var vipBonus = this.User.Vip.GetCapacityBonus();
            var bonus = vipBonus;
            return bonus;
        }

        /// <summary>
        /// Every pure getter reads the level 1 info of the type, whatever level the user has
        /// otherwise reached.
        /// </summary>
        public double GetPureAttackPower(SceneObjectType troopType)
        {
            return troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Attack;
        }

        public double GetPureAverageDefenderPower(SceneObjectType troopType)
        {
            return troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.GetAverageDefence();
        }

        public double GetPureDefenderPower(SceneObjectType troopType, TroopsGroupId groupId)
        {
            return troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.GetDefence(groupId);
        }

        public double GetPureReconPower(SceneObjectType troopType)
        {
            if (troopType.TroopsInfo.KindId != TroopsKindId.Recon)
            {
                return 0;
            }

            // Takes the defence entry at the list index equal to the numeric value of
            // TroopsGroupId.Recon, so this picks the recon entry only if the Defense list is
            // ordered by group id.
            return troopType.TroopsInfo.GetLevelInfo(1).BattleParameters.Defense[(int)TroopsGroupId.Recon].Defense;
        }

        public double GetPureSpeed(SceneObjectType troopType)
        {
            return troopType.TroopsInfo.GetLevelInfo(1).Speed;
        }

        public Resources GetPureConsumption(SceneObjectType troopType)
        {
            return troopType.TroopsInfo.GetLevelInfo(1).Resources;
        }

        public double GetPureResourcesCapacity(SceneObjectType troopType)
        {
            return troopType.TroopsInfo.GetLevelInfo(1).ResourcesCapacity;
        }

        /// <summary>
        /// Each alliance achievement helper sums one field of AlianceAchievementBonusInfo through
        /// User.Stats; the lambda selects that field.
        /// </summary>
        public double GetAllianceAchievementAntigenBonus()
        {
            return this.User.Stats.GetAchievementBonusSum((AlianceAchievementBonusInfo bi) => bi.AntigenBonus);
        }

        public double GetAllianceAchievementDefenceBonus()
        {
            return this.User.Stats.GetAchievementBonusSum((AlianceAchievementBonusInfo bi) => bi.DefenseBonus);
        }

        public double GetAllianceAchievementAttackBonus()
        {
            return this.User.Stats.GetAchievementBonusSum((AlianceAchievementBonusInfo bi) => bi.AttackBonus);
        }

        /// <summary>
        /// Skips technologies at level 0 and those whose level is above the number of defined level
        /// infos, so GetLevelInfo is only called for levels 1 through Length. A type id listed in
        /// both TroopsAttackBonus and TroopsBonus gets both values, and TroopsBonus also counts
        /// toward defence in GetTechnologiesDefenceBonus.
        /// </summary>
        public int GetTechnologiesAttackBonus(int typeId)
        {
            var bonus = 0;
            foreach (var technology in this.TechnologyCenter.ReasearchedTechnologies)
            {
                var level = technology.Level;
                if (level == 0 || technology.Type.TechnologyInfo.LevelInfos.Length < level)
                {
                    continue;
                }

                var levelInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
                int tempBonus;
                if (levelInfo.TroopsAttackBonus != null && levelInfo.TroopsAttackBonus.TryGetValue(typeId, out tempBonus))
                {
                    bonus += tempBonus;
                }

                if (levelInfo.TroopsBonus != null && levelInfo.TroopsBonus.TryGetValue(typeId, out tempBonus))
                {
                    bonus += tempBonus;
                }
            }

            return bonus;
        }

        /// <summary>
        /// Uses the same level checks as the attack version; both TroopsDefBonus and the shared
        /// TroopsBonus are added.
        /// </summary>
        public int GetTechnologiesDefenceBonus(int typeId)
        {
            var bonus = 0;
            foreach (var technology in this.TechnologyCenter.ReasearchedTechnologies)
            {
                var level = technology.Level;
                if (level == 0 || technology.Type.TechnologyInfo.LevelInfos.Length < level)
                {
                    continue;
                }

                var levelInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
                int tempBonus;
                if (levelInfo.TroopsDefBonus != null && levelInfo.TroopsDefBonus.TryGetValue(typeId, out tempBonus))
                {
                    bonus += tempBonus;
                }

                if (levelInfo.TroopsBonus != null && levelInfo.TroopsBonus.TryGetValue(typeId, out tempBonus))
                {
                    bonus += tempBonus;
                }
            }

            return bonus;
        }

        /// <summary>
        /// Only TroopsMoveSpeedBonus counts for speed; TroopsBonus is not used here.
        /// </summary>
        public int GetTechnologiesSpeedBonus(int typeId)
        {
            var bonus = 0;
            foreach (var technology in this.TechnologyCenter.ReasearchedTechnologies)
            {
                var level = technology.Level;
                if (level == 0 || technology.Type.TechnologyInfo.LevelInfos.Length < level)
                {
                    continue;
                }

                var levelInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
                int tempBonus;
                if (levelInfo.TroopsMoveSpeedBonus != null && levelInfo.TroopsMoveSpeedBonus.TryGetValue(typeId, out tempBonus))
                {
                    bonus += tempBonus;
                }
            }

            return bonus;
        }

        /// <summary>
        /// Returns false at once when hourly money income is below 10. Otherwise the pure
        /// consumption is scaled by -1, its money times count is subtracted from income, and what
        /// is left must stay strictly above 10. With income 100 and a scaled money figure of 5, 10
        /// troops leave 50 and pass, while 18 troops leave exactly 10 and fail.
        /// </summary>
        public bool IsOperationSafe(int sotId, long count)
        {
            const int minMoneyPerHour = 10;

            var moneyPerHour = this.User.Resources.ResourcesPerHour.Money;
            if (moneyPerHour < minMoneyPerHour)
            {
                return false;
            }

            var troopType = StaticData.GetObjectType(sotId);
            var consumption = Resources.Scale(this.GetPureConsumption(troopType), -1);
            return moneyPerHour - (consumption.Money * count) > minMoneyPerHour;
        }

        /// <summary>
        /// Picks the support list that matches the strategy's own kind; any other kind yields null,
        /// which every caller checks for.
        /// </summary>
        private List<SupportItem> GetStrategySupportItems(SceneObjectType strategyType)
        {
            var strategyParameters = strategyType.TroopsInfo.SupportParameters;
              switch (strategyType.TroopsInfo.KindId)
                {
                    case TroopsKindId.Attacking:
                        return strategyParameters.Attack;
                    case TroopsKindId.Defensive:
                        return strategyParameters.Defense;
                    case TroopsKindId.Recon:
                        return strategyParameters.Intelligence;
                    default:
                        return null;
                }
        }

        /// <summary>
        /// Resolves each support item's TroopsTypeId to its static type and drops ids with no type.
        /// Returns null, not an empty list, when the strategy kind has no support list.
        /// </summary>
        public List<SceneObjectType> GetStrategySupportTypes(SceneObjectType strategyType)
        {
          var supportItems = this.GetStrategySupportItems(strategyType);

          if (supportItems == null)
              return null;

          return supportItems.Select(a => StaticData.GetObjectType((int)a.TroopsTypeId)).Where(o => o != null).ToList();
        }

        /// <summary>
        /// Single requires exactly one support item with the given TroopsTypeId in the chosen list;
        /// none or several make it throw InvalidOperationException. Kinds other than the three
        /// return 0.
        /// </summary>
        public double GetStrategySupportBonus(SceneObjectType strategyType, TroopsTypeId troopsTypeId)
        {
            var strategyParameters = strategyType.TroopsInfo.SupportParameters;
            switch (strategyType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return strategyParameters.Attack.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
                case TroopsKindId.Defensive:
                    return strategyParameters.Defense.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
                case TroopsKindId.Recon:
                    return strategyParameters.Intelligence.Single(a => a.TroopsTypeId == troopsTypeId).Bonus;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the per-unit maximum bonus for the strategy's kind, or 0 for other kinds; the
        /// overload below multiplies it by the strategy count, e.g. 5 per strategy with count 4
        /// gives 20.
        /// </summary>
        public double GetStrategyMaxBonus(SceneObjectType strategyType)
        {
            var strategyParameters = strategyType.TroopsInfo.SupportParameters;
              switch (strategyType.TroopsInfo.KindId)
                {
                    case TroopsKindId.Attacking:
                        return strategyParameters.MaxAttack;
                    case TroopsKindId.Defensive:
                        return strategyParameters.MaxDefence;
                    case TroopsKindId.Recon:
                        return strategyParameters.MaxIntelligence;
                    default:
                        return 0;
                }
        }

        public double GetStrategyMaxBonus(SceneObjectType strategyType, long count)
        {
            return this.GetStrategyMaxBonus(strategyType) * count;
        }

        /// <summary>
        /// A null type, TroopsInfo or SupportParameters gives 0; otherwise the result is capacity
        /// per strategy unit times count, e.g. 10 * 3 = 30.
        /// </summary>
        public long GetStrategyMaxCapacity(SceneObjectType strategyType, long count)
        {
            if (strategyType == null || strategyType.TroopsInfo == null || strategyType.TroopsInfo.SupportParameters == null)
                return 0;

            return strategyType.TroopsInfo.SupportParameters.Capacity * count;
        }

        /// <summary>
        /// Adds bonus * count for every support item whose type id appears in the group. No
        /// capacity cap is applied here, so counts are taken as given. A null or empty group, or a
        /// kind with no support list, gives 0.
        /// </summary>
        public double GetStrategyCurrentBonus(SceneObjectType strategyType, Dictionary<int, long> existingSupportGroup)
        {
            var bonus = 0d;
            if (existingSupportGroup.IsNullOrEmpty())
                return bonus;

            var supportItems = GetStrategySupportItems(strategyType);
            if (supportItems.IsNullOrEmpty())
                return bonus;

            foreach (var supportItem in supportItems)
            {
                foreach (var existTroop in existingSupportGroup)
                {
                    if ((int)supportItem.TroopsTypeId == existTroop.Key)
                    {
                        bonus += supportItem.Bonus * existTroop.Value;
                    }
                }
            }

            return bonus;
        }

        /// <summary>
        /// Fills the support group greedily, highest item bonus first, up to capacity per strategy
        /// times strategyCount. Example: capacity 10 with 2 strategies gives 20; with item A (bonus
        /// 5, 15 selected) and item B (bonus 3, 10 selected), A takes 15, B takes the remaining 5,
        /// the total reaches 20 and the group is returned. Returns null when nothing is selected,
        /// the type is null or the kind has no support list.
        /// </summary>
        public Dictionary<int, long> GetStrategyExistingSupportGroup(SceneObjectType strategyType, Dictionary<int, long> selectedTroops, long strategyCount)
        {
            if (selectedTroops.IsNullOrEmpty() || strategyType == null)
                return null;
            var curCapacity = (long)0;
            var exisGroup = new Dictionary<int, long>();
            var supportItems = GetStrategySupportItems(strategyType);
            if (supportItems.IsNullOrEmpty())
                return null;
            var maxCapacity = this.GetStrategyMaxCapacity(strategyType, strategyCount);

            foreach (var supportItem in supportItems.OrderByDescending(i => i.Bonus))
            {
                long currentTroopById;

                if (!selectedTroops.TryGetValue((int)supportItem.TroopsTypeId, out currentTroopById))
                    continue;

                // Takes the whole selection if it fits, otherwise only the remaining room.
                var itemToAdd = curCapacity + currentTroopById <= maxCapacity ? currentTroopById : (maxCapacity - curCapacity);
                curCapacity += itemToAdd;
                // Support items must not repeat a TroopsTypeId, since Dictionary.Add throws on a
                // duplicate key.
                exisGroup.Add((int)supportItem.TroopsTypeId, itemToAdd);
                
                // Stops as soon as capacity is exactly filled, so lower-bonus items after that
                // point are not added at all.
                if (curCapacity == maxCapacity)
                {
                    return exisGroup;
                }
            }

            return exisGroup;
        }

        /// <summary>
        /// Counts home troops plus troops in units: the whole payload of each unit owned by
        /// AppModel.UserId, and only that user's support share in units owned by others. Units
        /// without a payload or with a pending departure back are skipped. The total is filtered to
        /// the regular form of the group and costed without bonuses.
        /// </summary>
        public Resources GetPureTroopsConsumption(TroopsGroupId group)
        {
            var troops = new Troops();
            troops.AddTroops(this.Get());


            foreach (var unit in this.User.Units.Get())
            {
                if (unit.TroopsPayload == null
                    || unit.StatePendingDepartureBack != null)
                {
                    continue;
                }

                if (unit.OwnerUserId == AppModel.UserId)
                {
                    troops.AddTroops(unit.TroopsPayload.Troops);
                }
                else
                {
                    var support = unit.TroopsPayload.GetSupportTroops(AppModel.UserId);
                    if (support != null)
                    {
                        troops.AddTroops(support.Troops);
                    }
                }
            }

            var filteredTroops = troops.GetTroopsOfGroup(group.ToRegular());

            return this.GetPureTroopsConsumption(filteredTroops);
        }

        /// <summary>
        /// Passes no bonuses, so the result is the plain per-type consumption summed into one
        /// Resources.
        /// </summary>
        public Resources GetPureTroopsConsumption(Troops troops)
        {
            var troopsConsumption = this.CalculateTroopsConsumption(troops, null);
            return new Resources().Add(troopsConsumption.Values.ToArray());
        }

        /// <summary>
        /// Builds per-type consumption as level 1 Resources scaled by count. An unknown type id
        /// throws, and types whose Resources are null are left out. When bonuses are given, an
        /// entry whose key is in the dictionary is scaled by (1 - bonus / 100), so a bonus of 25
        /// leaves 75 percent; the lookup uses the troop type ids from troops.CountByType as keys.
        /// </summary>
        public Dictionary<int, Resources> CalculateTroopsConsumption(Troops troops, Dictionary<int, double> consumtionBonuses)
        {
            var troopConsumptions = new Dictionary<int, Resources>();

            foreach (var troop in troops.CountByType)
            {
                var troopType = StaticData.GetObjectType(troop.Key);

                if (troopType == null)
                    throw new Exception(string.Format("Could not find troops type {0}", troop.Key));

                var count = troop.Value;
                var resources = troopType.TroopsInfo.GetLevelInfo(1).Resources;

                if (resources != null)
                {
                    troopConsumptions.Add(troop.Key, Resources.Scale(resources, count));
                }
            }

            if (consumtionBonuses != null)
                foreach (var consumption in troopConsumptions)
                {
                    if (consumtionBonuses.ContainsKey(consumption.Key))
                    {
                        consumption.Value.Scale(1 - consumtionBonuses[consumption.Key] / 100);
                    }
                }

            return troopConsumptions;
        }

        /// <summary>
        /// Sums pure capacity times count over types of the given kind, or over every type for
        /// TroopsKindId.All, then applies the VIP capacity bonus once to the total.
        /// </summary>
        public double GetTroopsResourcesCapacity(Troops troops, TroopsKindId kindId)
        {
            double troopsCapacityPure = 0;

            foreach (var troop in troops.CountByType)
            {
                var troopType = StaticData.GetObjectType(troop.Key);
                var count = troop.Value;

                if (kindId == TroopsKindId.All || troopType.TroopsInfo.KindId == kindId)
                {
                    troopsCapacityPure += this.GetPureResourcesCapacity(troopType) * count;
                }
            }

            var resourcesCapacityBonus = this.GetResourcesCapacityBonus();
            var troopsCapacity = troopsCapacityPure * (1 + (resourcesCapacityBonus / 100.0));
            return troopsCapacity;
        }

        /// <summary>
        /// Adds Losses.Capacity() of every entry in Losses and FreeLosses; massacre losses are not
        /// counted, and either list may be null.
        /// </summary>
        public long GetTotalTroopsLossesCount()
        {
            var result = 0L;

            if (this.Losses != null)
            {
                foreach (var losses in this.Losses)
                {
                    result += losses.Losses.Capacity();
                }
            }

            if (this.FreeLosses != null)
            {
                foreach (var losses in this.FreeLosses)
                {
                    result += losses.Losses.Capacity();
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the highest-level hospital; no hospital, no level info, or an unset percent for the
        /// chosen side each give 0.
        /// </summary>
        public double GetFreeRessurectionPercent(bool forAttack = true)
        {
          var levelInfo = this.GetHospitalLevelInfo();
          if (levelInfo == null)
              return 0;

          var percent = forAttack ? levelInfo.FreeLossesResurrectionPercentAttack : levelInfo.FreeLossesResurrectionPercentDefence;
          return percent == null ? 0 : percent.Value;
        }

        private BuildingLevelInfo GetHospitalLevelInfo()
        {
          var hospital = this.User.Sector.GetBuildingWithMaxLevel(BuildingTypeId.BuildingIdHospital);
          if (hospital == null)
          {
              return null;
          }

          var levelInfo = hospital.Type.BuildingInfo.GetLevelInfo(hospital.Level);
          if (levelInfo == null)
          {
              return null;
          }

          return levelInfo;
        }

        /// <summary>
        /// For each type, construction ticks from ConstructionData (using level 1 construction
        /// seconds) are multiplied by the count and by a hospital percent: the infantry percent
        /// when the group's regular form is Infantry, the general one otherwise. Example: 1000
        /// ticks, 3 troops and 50 percent add 1500 ticks. Each type's share is truncated to whole
        /// ticks before it is added.
        /// </summary>
        public TimeSpan GetHealingTime(Troops troops)
        {
            var ticksSum = 0L;

            foreach (var pair in troops.CountByType)
            {
                var typeId = pair.Key;
                var troopType = StaticData.GetObjectType(typeId);
                var groupIdForCostFactor = troopType.TroopsInfo.GroupId;

                var saleableInfo = troopType.SaleableInfo.GetLevelInfo(1);
                var ticks = this.ConstructionData.GetConstructionTicks2(troopType, saleableInfo.ConstructionSeconds);

                if (groupIdForCostFactor.ToRegular() == TroopsGroupId.Infantry)
                {
                    ticksSum += (long)(ticks * pair.Value * AppModel.Settings.Features.Hospital.HealingTimePercentsInfantry / 100.0);
                }
                else
                {
                    ticksSum += (long)(ticks * pair.Value * AppModel.Settings.Features.Hospital.HealingTimePercents / 100.0);
                }
            }

            return TimeSpan.FromTicks(ticksSum);
        }

        /// <summary>
        /// Sums pure power over each free-loss entry separately; since GetTroopsPower rounds on
        /// every call, each entry is rounded before the sum.
        /// </summary>
        public double GetFreeLossesPurePower()
        {
            if (this.FreeLosses.IsNullOrEmpty())
            {
                return 0;
            }

            return FreeLosses.Sum(l => this.GetPureTroopsPower(l.Losses));
        }

        /// <summary>
        /// Adds FreeLossesPowerLimit over all sector buildings above level 0 that define it, so
        /// several such buildings raise the limit together.
        /// </summary>
        public double GetFreeLossesPowerLimit()
        {
            var result = 0d;

            foreach (var building in this.User.Sector.Buildings)
            {
                if (building.Type.BuildingInfo == null)
                {
                    continue;
                }

                var level = building.Level;
                if (level == 0)
                {
                    continue;
                }

                var levelInfo = building.Type.BuildingInfo.GetLevelInfo(level);
                if (levelInfo == null || !levelInfo.FreeLossesPowerLimit.HasValue)
                {
                    continue;
                }

                result += levelInfo.FreeLossesPowerLimit.Value;
            }

            return result;
        }

        /// <summary>
        /// TryGetValue leaves requiredLevel at 0 when the group has no entry, so an unlisted group
        /// needs level 0.
        /// </summary>
        public int GetRequiredLevelForMutation(TroopsGroupId groupId)
        {
          int requiredLevel;
          StaticData.Current.TowerData.MutationRequiredLevel.TryGetValue((int)groupId, out requiredLevel);
          return requiredLevel;
        }

        /// <summary>
        /// The alliance and level bonuses are percents turned into fractions, both subtracted from
        /// 1, and the product is floored. Example: antigen 10, alliance 5 and level 5 with count 3
        /// gives floor(10 * 0.9 * 3) = 27.
        /// </summary>
        public double TroopsToAntigenWithBonuses(int typeId, long count)
        {
            var allianceBonus = this.GetAllianceAchievementAntigenBonus() * 0.01;
            var levelBonus = this.User.Experience.GetMutationCostBonus() * 0.01;
            var troopObjectType = StaticData.GetObjectType(typeId);
            var troopAntigen = troopObjectType.TroopsInfo.LevelInfos[0].Antigen;
            troopAntigen = Math.Floor(troopAntigen * (1 - allianceBonus - levelBonus) * count);
            return troopAntigen;
        }

        /// <summary>
        /// Pure only by default: passing withBonuses as true makes this the same as GetTroopsPower.
        /// </summary>
        public double GetPureTroopsPower(Dictionary<int, long> troops, bool withBonuses = false)
        {
            return GetTroopsPower(troops, withBonuses);
        }

        public double GetPureTroopsPower(Troops troops, bool withBonuses = false)
        {
            return this.GetPureTroopsPower(troops == null ? null : troops.CountByType, withBonuses);
        }

        /// <summary>
        /// Bonused power, with each type valued by its own kind's formula.
        /// </summary>
        public double GetTroopsPower(Troops troops)
        {
            return this.GetPureTroopsPower(troops, true);
        }

        public double GetTroopsPower(Troops troops, TroopsKindId kindId, bool withBonuses)
        {
            return troops == null ? 0 : this.GetTroopsPower(troops.CountByType, kindId, withBonuses);
        }

        public double GetTroopsPower(Troops troops, bool withBonuses)
        {
            return troops == null ? 0 : this.GetTroopsPower(troops.CountByType, withBonuses);
        }

        /// <summary>
        /// Each type is valued by its own kind; unknown types and types without TroopsInfo add
        /// nothing. The sum is rounded once at the end, e.g. 2 * 10.4 + 1 * 3.3 = 24.1 becomes 24.
        /// </summary>
        public double GetTroopsPower(Dictionary<int, long> troops, bool withBonuses)
        {
            if (troops == null)
            {
                return 0;
            }

            var power = 0.0;

            foreach (var troop in troops)
            {
                var troopType = StaticData.GetObjectType(troop.Key);
                if (troopType == null || troopType.TroopsInfo == null)
                {
                    continue;
                }

                power += this.GetTroopPower(troopType.TroopsInfo.KindId, troop.Key, withBonuses) * troop.Value;
            }

            return Math.Round(power);
        }

        /// <summary>
        /// Values every type with the formula of the given kind instead of its own, so asking for
        /// recon power of non-recon types yields 0 for them.
        /// </summary>
        public double GetTroopsPower(Dictionary<int, long> troops, TroopsKindId kindId, bool withBonuses)
        {
            if (troops == null)
            {
                return 0;
            }

            var power = 0.0;
            foreach (var troop in troops)
            {
                power += this.GetTroopPower(kindId, troop.Key, withBonuses) * troop.Value;
            }

            return Math.Round(power);
        }

        /// <summary>
        /// A null type gives 0, and so does any kind other than Attacking, Defensive or Recon.
        /// </summary>
        public double GetTroopPower(TroopsKindId usedKindId, int typeId, bool withBonuses)
        {
            var troopType = StaticData.GetObjectType(typeId);

            if (troopType == null)
            {
                return 0;
            }

            switch (usedKindId)
            {
                case TroopsKindId.Attacking:
                    return withBonuses ? this.GetAttackPower(troopType) : this.GetPureAttackPower(troopType);
                case TroopsKindId.Defensive:
                    return withBonuses ? this.GetAverageDefenderPower(troopType) : this.GetPureAverageDefenderPower(troopType);
                case TroopsKindId.Recon:
                    return withBonuses ? this.GetReconPower(troopType) : this.GetPureReconPower(troopType);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unlike GetTroopPower, the kind comes from the type itself, and a kind outside the three
        /// throws ArgumentException instead of returning 0.
        /// </summary>
        protected double GetPureTroopPower(int typeId)
        {
            var troopType = StaticData.GetObjectType(typeId);

            switch (troopType.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    return this.GetPureAttackPower(troopType);
                case TroopsKindId.Defensive:
                    return this.GetPureAverageDefenderPower(troopType);
                case TroopsKindId.Recon:
                    return this.GetPureReconPower(troopType);
                default:
                    throw new ArgumentException("Unknown kindId");
            }
        }
    }
}
