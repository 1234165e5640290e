/*
 * Static definitions for dragon abilities, read from JSON. Each AbilityType lists per-level steps,
 * each with an improvement time, improvement and activation prices and a bonus, plus prerequisites
 * on other abilities. The commands read these to price and gate improvements.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Dragon.Data
{
    public class AbilityType
    {
        [Json.JsonAttribute("i")]
        public int Id;
        [Json.JsonAttribute("n")]
        public LocalizedText Name;
        [Json.JsonAttribute("d")]
        public LocalizedText Description;
        /// <summary>
        /// May be null, meaning no prerequisites; this is checked only when the ability is first
        /// acquired.
        /// </summary>
        [Json.JsonAttribute("r")]
        public List<RequiredAbility> RequiredAbilities;
        [Json.JsonAttribute("e")]
        public AbilityEffectTypeId EffectTypeId;
        [Json.JsonAttribute("g")]
        public AbilityGroupId GroupId;
        [Json.JsonAttribute("t")]
        public AbilityTreeId TreeId;
        /// <summary>
        /// Entry i describes raising the ability from level i to i+1, since ImproveAbilityCmd
        /// indexes the list by current level, so the list length is the maximum level.
        /// </summary>
        [Json.JsonAttribute("l")]
        public List<AbilityTypeLevelInfo> LevelInfos;
        [Json.JsonAttribute("h")]
        public int? HidesByAbilityId;
    }

    public class AbilityTypeLevelInfo
    {
        [Json.JsonAttribute("s")]
        public double ImprovementSeconds;
        [Json.JsonAttribute("i")]
        public AbilityImprovementPrice ImprovementPrice;
        [Json.JsonAttribute("a")]
        public DragonResources ActivationPrice;
        [Json.JsonAttribute("b")]
        public AbilityBonus Bonus; //Effect and Troops bonuses description
    }

    public class AbilityImprovementPrice
    {
        [Json.JsonAttribute("p")]
        public double DragonPoints;
        [Json.JsonAttribute("r")]
        public Resources Resources;
        [Json.JsonAttribute("d")]
        public DragonResources DragonResources;

        /// <summary>
        /// Deep copy: the nested Resources and DragonResources are cloned and null stays null, so
        /// changing the copy leaves the static price untouched.
        /// </summary>
        public AbilityImprovementPrice Clone()
        {
            return new AbilityImprovementPrice
            {
                DragonPoints = DragonPoints,
                Resources = Resources == null ? null : Resources.Clone(),
                DragonResources = DragonResources == null ? null : DragonResources.Clone()
            };
        }
    }

    public class AbilityBonus
    {
        [Json.JsonAttribute("e")]
        public long Experience;
        [Json.JsonAttribute("v")]
        public double EffectValue;
        [Json.JsonAttribute("t")]
        public Troops.Troops Troops;
    }

    public class RequiredAbility
    {
        public RequiredAbility()
        {
        }

        public RequiredAbility(int abilityTypeId, int requiredLevel)
        {
            AbilityTypeId = abilityTypeId;
            RequiredLevel = requiredLevel;
        }

        [Json.JsonAttribute("i")]
        public int AbilityTypeId;

        /// <summary>
        /// Minimum level the required ability must have; an equal level satisfies it.
        /// </summary>
        [Json.JsonAttribute("l")]
        public int RequiredLevel;
    }
}
