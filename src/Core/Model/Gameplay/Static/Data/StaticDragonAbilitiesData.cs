/*
 * Holds dragon ability configuration loaded from JSON under short keys, plus a lookup from ability
 * id to ability type. Cache builds that lookup from AbilityTypes and has to run before
 * GetAbilityType, which reads the lookup directly.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon.Data;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticDragonAbilitiesData
    {
        [Json.Json("s")]
        public List<AbilityType> AbilityTypes;

        [Json.Json("d")]
        public Resources[] PointsDiscardPriceByAttempt;

        [Json.Json("p")]
        public Dictionary<int, int> AbilityPointsPerLevel;
        [Json.Json("t")]
        public Dictionary<int, int[]> AffectedTroopsTypesByEffect;
        [Json.Json("a")]
        public List<TreeElement> TreeData;

        [Json.JsonSkip]
        private Dictionary<int, AbilityType> _abilityTypeById;


        public StaticDragonAbilitiesData()
        {

        }

        public void Cache()
        {
            // ToDictionary throws if two ability types share an Id, so ids in AbilityTypes must be
            // unique.
            _abilityTypeById = AbilityTypes.ToDictionary(type => type.Id, type => type);
        }

        public AbilityType GetAbilityType(int typeId)
        {
            AbilityType result;
            // An unknown id leaves result at its default of null, so callers get null rather than
            // an exception.
            _abilityTypeById.TryGetValue(typeId, out result);
            return result;
        }
    }
}
