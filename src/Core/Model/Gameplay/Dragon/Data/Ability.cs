/*
 * Holds one owned dragon ability: its type id and construction state. It looks up the static
 * AbilityType lazily and caches it, merges its state from another copy, and computes a hash.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Dragon.Data
{
    public class Ability : IUpdatable<Ability>
    {
        [Json.JsonAttribute("t")]
        public int TypeId;
        [Json.JsonAttribute("c")]
        public Common.SceneObjects.Info.ConstructionObjInfo ConstructionInfo;

        [JsonSkip]
        private AbilityType _type;
        [JsonSkip]
        public AbilityType AbilityType { get { return _type ?? (_type = Static.StaticData.Current.DragonAbilitiesData.GetAbilityType(TypeId)); } }

        public void Update(UserEditGuard user, Ability other)
        {
            // A level change is what alters the dragon's effects, so a dragon change is queued
            // only then.
            var needRefreshEffects = ConstructionInfo.Level != other.ConstructionInfo.Level;

            if (needRefreshEffects) user.Dragon.OnChanged.Enqueue();

            TypeId = other.TypeId;
            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo, null);
        }

        public int CalcHash()
        {
            return TypeId * 397 ^ ConstructionInfo.CalcHash();
        }
    }
}
