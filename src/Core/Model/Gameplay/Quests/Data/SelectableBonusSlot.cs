/*
 * Serializable slot among a quest's selectable bonuses: a list of prizes plus the IsDynamic and
 * SkipStrategyUnitsCalc flags.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public class SelectableBonusSlot
    {
        [JsonAttribute("d")]
        public bool IsDynamic;

        [JsonAttribute("l")]
        public List<UserPrize> Bonuses;

        [JsonAttribute("s")]
        public bool SkipStrategyUnitsCalc;
    }
}
