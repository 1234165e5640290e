/*
 * Turns one technology level's data into display rows, each made of a bonus name, a value and a
 * resource type. GetItems walks the nullable bonus fields of a TechnologyLevelInfo in a fixed
 * order and yields a TechnologyBonus.Params for each field that is present. Values are formatted
 * as rounded grouped numbers or as percentages in the localization culture. The base context shows
 * only the first yielded bonus, as SimpleBonus, with a plain level number. The extended context
 * lists every bonus and localizes the level label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Localization;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Military.Forms.TechInfo
{
    public class TechLevelInfoItemBaseContext : SimpleContext, ISettableContext<TechLevelInfoItemBaseContext.Params>
    {
        protected enum TroopBonusType
        {
            Consuption,
            MovementSpeed,
            ConstructionSpeed
        }

        public readonly BoolProperty IsCurrentLevel = new BoolProperty();
        public readonly BoolProperty IsLastLevel = new BoolProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly StringProperty BonusName = new StringProperty();
        /// <summary>
        /// Holds only the first bonus row of the level.
        /// </summary>
        public readonly TechnologyBonus SimpleBonus = new TechnologyBonus ();

        #region Public

        public virtual void Set(Params value)
        {
            SetBaseProperties(value);
            // GetItems is lazy, so ToList forces the whole sequence once before the first entry is
            // picked.
            var list = GetItems(value.LevelInfo).ToList();

            // With no bonuses, SimpleBonus keeps whatever an earlier Set put there.
            if (list.Count > 0)
            {
                SimpleBonus.Set (list[0]);
            }
        }

        #endregion

        #region Protected

        protected void SetBaseProperties(Params value)
        {
            SetLevel(value.Level);
            IsCurrentLevel.Set(value.IsCurrentLevel);
            IsLastLevel.Set(value.IsLastLevel);
        }

        /// <summary>
        /// The base version shows the raw number; the extended subclass replaces it with a
        /// localized label.
        /// </summary>
        protected virtual void SetLevel(int level)
        {
            Level.Set(level);
        }

        /// <summary>
        /// Yields lazily in the order of the regions below. The first row is therefore the first
        /// present field in that order, and it becomes SimpleBonus in the base context. A null
        /// levelInfo throws on the first field access.
        /// </summary>
        protected IEnumerable<TechnologyBonus.Params> GetItems(TechnologyLevelInfo levelInfo)
        {
            #region Calculation Speed Bonus
            // Credits per hour, rounded to a whole number. For example, 1234.6 becomes 1235 and
            // prints with the group separators of the current culture.
            if (levelInfo.SpeedPerHour != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = true,
                    ResourceType = ResourceTypeId.Credits,
                    CurrentValue = LevelNumberString(levelInfo.SpeedPerHour.Value),
                    BonusName = Names.Speed,
                };
            }
            #endregion

            #region Speed Reduction Bonus
            // Stored as a fraction, so 0.15 shows as 15.00%.
            if (levelInfo.SpeedReductionPercentBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString(levelInfo.SpeedReductionPercentBonus.Value),
                    BonusName = Names.SpeedReduction,
                };
            }
            #endregion

            #region Bonuses for Resource Speed Bonus
            // Yields one row per resource key, each carrying its own resource type for the icon.
            if (levelInfo.DynamicResourceMiningSpeedPerHour != null)
            {
                var dynamicResourceMiningSpeedPerHour = levelInfo.DynamicResourceMiningSpeedPerHour;
                foreach (var key in dynamicResourceMiningSpeedPerHour.Keys)
                {
                    yield return new TechnologyBonus.Params()
                    {
                        IsResource = true,
                        ResourceType = key,
                        CurrentValue = LevelNumberString(dynamicResourceMiningSpeedPerHour[key]),
                        BonusName = Names.ExtractSpeed,
                    };
                }
            }
            #endregion

            #region Bonuses for Resource Mining Limit
            // A zero bonus is skipped as well as a null one. PlusPercent reads the value as whole
            // percent, so 20 shows as +20%.
            if (levelInfo.ResourceMiningLimitBonus != null && levelInfo.ResourceMiningLimitBonus.Value != 0)
            {
                yield return new TechnologyBonus.Params()
                {
                    IsResource = true,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PlusPercent(levelInfo.ResourceMiningLimitBonus.Value),
                    BonusName = Names.ExtractLimit,
                };
            }
            #endregion

            #region Criminal Operation Power Bonus
            // No BonusName is set, so this row's name stays null. The same holds for the tech
            // speed and boundary bonuses.
            if (levelInfo.CriminalOperationPowerBonus != null)
            {
                yield return new TechnologyBonus.Params()
                {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString(levelInfo.CriminalOperationPowerBonus.Value),
                };
            }
            #endregion

            #region Accelerate Technology Speed Bonus
            // Stored as a multiplier, so 1.25 becomes 0.25 and shows as 25.00%.
            if (levelInfo.TechSpeedBonus != null)
            {
                yield return new TechnologyBonus.Params()
                {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString(levelInfo.TechSpeedBonus.Value - 1.0)
                };
            }
            #endregion

            #region Storage Bonus
            // Yields one storage row per resource key.
            if (levelInfo.StorageBonus != null)
            {
                var storageBonus = levelInfo.StorageBonus;
                foreach (var key in storageBonus.Keys)
                {
                    yield return new TechnologyBonus.Params()
                    {
                        IsResource = true,
                        ResourceType = key,
                        CurrentValue = LevelNumberString(storageBonus[key]),
                        BonusName = Names.Storage,
                    };
                }
            }
            #endregion

            #region Refuse Bonus
            // Cast to float, then rounded to a whole number by LevelNumberString.
            if (levelInfo.AdsRefuseBonus != null)
            {
                yield return new TechnologyBonus.Params()
                {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = LevelNumberString((float) levelInfo.AdsRefuseBonus.Value),
                    BonusName = Names.DiscountPackages,
                };
            }
            #endregion

            #region Skirmishes Attack Defense Bonuses
            // Skirmish counts print with plain double.ToString(), not through the localization
            // culture used by the percent helpers.
            if (levelInfo.AttackSkirmishCountBonus != null)
            {
                double value = levelInfo.AttackSkirmishCountBonus.Value;
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = value.ToString(),
                    BonusName = Names.AttackSkirmishCount,
                };
            }
            if (levelInfo.DefenceSkirmishCountBonus != null)
            {
                double value = levelInfo.DefenceSkirmishCountBonus.Value;
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = value.ToString(),
                    BonusName = Names.DefenceSkirmishCount,
                };
            }
            
            #endregion

            #region Raid Bonuses
            // Raid, swindle and hack bonuses are fractions passed through PercentString, so 0.1
            // shows as 10.00%.
            if (levelInfo.AttackRaidsPercentBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString((float)levelInfo.AttackRaidsPercentBonus.Value),
                    BonusName = Names.AttackRaidsPercent,
                };
            }
            if (levelInfo.DefenceRaidsPercentBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString((float)levelInfo.DefenceRaidsPercentBonus.Value),
                    BonusName = Names.DefenceRaidsPercent,
                };
            }
            #endregion

            #region Swindle Bonuses
            if (levelInfo.AttackSwindlesPercentBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString((float)levelInfo.AttackSwindlesPercentBonus.Value),
                    BonusName = Names.AttackSwindlesPercent,
                };
            }
            if (levelInfo.DefenceSwindlesPercentBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString((float)levelInfo.DefenceSwindlesPercentBonus.Value),
                    BonusName = Names.DefenceSwindlesPercent,
                };
            }
            #endregion

            #region Illegal Deal Bonus
            if (levelInfo.AttackHackPercentBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString((float)levelInfo.AttackHackPercentBonus.Value),
                    BonusName = Names.AttackHackPercent,
                };
            }
            #endregion

            #region Troops Bonuses
            // Troop bonuses are dictionaries, and only the first entry's value is shown. An empty
            // dictionary gives FirstOrDefault's default pair, whose value is the type's default.
            if (levelInfo.TroopsAttackBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = LevelNumberString(levelInfo.TroopsAttackBonus.FirstOrDefault().Value),
                    BonusName = Names.TroopsAttackBonus,
                };
            }
            if (levelInfo.TroopsHitspointsBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = LevelNumberString(levelInfo.TroopsHitspointsBonus.FirstOrDefault().Value),
                    BonusName = Names.TroopsHitspointsBonus,
                };
            }
            if (levelInfo.TroopsDefBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = LevelNumberString(levelInfo.TroopsDefBonus.FirstOrDefault().Value),
                    BonusName = Names.TroopsDefBonus,
                };
            }
            if (levelInfo.TroopsMoveSpeedBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = LevelNumberString(levelInfo.TroopsMoveSpeedBonus.FirstOrDefault().Value),
                    BonusName = Names.TroopsMoveSpeedBonus,
                };
            }
            // A multiplier like the tech speed bonus: 0.8 minus 1 is -0.2, which shows as -20.00%.
            if (levelInfo.TroopsConstructionSpeedBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString(levelInfo.TroopsConstructionSpeedBonus.FirstOrDefault().Value - 1),
                    BonusName = Names.TroopsConstructionSpeedBonus,
                };
            }
            if (levelInfo.TroopsCreditsConsumptionBonus != null)
            {
                yield return new TechnologyBonus.Params() {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString(levelInfo.TroopsCreditsConsumptionBonus.FirstOrDefault().Value),
                    BonusName = Names.TroopsCreditsConsumptionSpeedBonus,
                };
            }
            #endregion

            #region Collection Bonus
            // Only the eight listed resource types are shown. Keys that don't convert to a
            // resource type, or that convert to another type, are skipped.
            if (levelInfo.CollectionResourceMiningLimitBonus != null)
            {
                var toShow = new List<ResourceTypeId>()
                {
                    ResourceTypeId.MetalOre,
                    ResourceTypeId.RareMetals,
                    ResourceTypeId.Crystals,
                    ResourceTypeId.BlackCrystals,
                    ResourceTypeId.Oil,
                    ResourceTypeId.Gas,
                    ResourceTypeId.Rubber,
                    ResourceTypeId.Bearings,
                };
                var bonus = levelInfo.CollectionResourceMiningLimitBonus;
                foreach (var key in bonus.Keys)
                {
                    ResourceTypeId resourceType;
                    // The stored bonus is scaled by 0.01 before PlusPercent, so 1500 shows as
                    // +15%.
                    if (key.TryResourceObjectToResourceType(out resourceType) && toShow.Contains(resourceType))
                    {
                        yield return new TechnologyBonus.Params()
                        {
                            IsResource = true,
                            ResourceType = resourceType,
                            CurrentValue = PlusPercent(0.01f * bonus[key]),
                            BonusName = Names.ExtractLimit,
                        };
                    }
                }
            }
            #endregion

            #region BoundaryTechBonus
            if (levelInfo.BoundaryTechBonus != null)
            {
                yield return new TechnologyBonus.Params()
                {
                    IsResource = false,
                    ResourceType = ResourceTypeId.None,
                    CurrentValue = PercentString(levelInfo.BoundaryTechBonus.Value),
                };
            }
            #endregion
        }

        /// <summary>
        /// Math.Round rounds midpoints to even before the cast, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        private string LevelNumberString(float value)
        {
            return LevelNumberString((int)Math.Round(value));
        }

        private string LevelNumberString(int value)
        {
            return value.ToString("N0");
        }

        private string PlusPercent(double value)
        {
            // The custom format drops decimals and adds a plus sign to positive values. So 12.4
            // gives "+12%", -3 gives "-3%" and 0 gives "0%".
            return value.ToString("+#;-#;0", LocalizationService.Language.CultureInfo) + "%";
        }

        private string PercentString(double value)
        {
            // Treats the value as a fraction and keeps two decimals, so 0.075 gives "7.50%". The
            // decimal separator follows the localization culture.
            string result = (value * 100).ToString("#0.00", LocalizationService.Language.CultureInfo) + "%";
            return result;
        }

        #endregion

        /// <summary>
        /// Inputs for one level row, built by the levels info form or the tech info form.
        /// </summary>
        public class Params
        {
            public int Level;
            public bool IsCurrentLevel;
            public bool IsLastLevel;
            public string Value;
            public TechnologyLevelInfo LevelInfo;
        }
    }

    /// <summary>
    /// Row variant that lists every bonus of the level instead of only the first.
    /// </summary>
    public class TechLevelInfoItemExtendedContext : TechLevelInfoItemBaseContext
    {
        public readonly ContextList<TechnologyBonus> Bonuses = new ContextList<TechnologyBonus>();

        public override void Set(Params value)
        {
            SetBaseProperties(value);
            // Bonuses receives the lazy sequence directly, without the ToList step of the base
            // Set.
            Bonuses.Set(GetItems(value.LevelInfo));
        }

        protected override void SetLevel(int level)
        {
            Level.SetLocalizedValue("forms-techLevelsInfo-level", level);
        }
    }
}
