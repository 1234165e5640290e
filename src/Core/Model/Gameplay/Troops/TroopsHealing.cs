/*
 * Serializable record of troops under healing, with short JSON keys; it can take another
 * instance's state and produce a hash over its id, troops and construction info.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Json;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class TroopsHealing : IUpdatable<TroopsHealing>
    {
        [JsonAttribute("i")]
        public long Id;

        [JsonAttribute("t")]
        public Troops Troops;

        [JsonAttribute("c")]
        public ConstructionObjInfo ConstructionInfo;

        #region methods

        public void Update(UserEditGuard user, TroopsHealing other)
        {
            Id = other.Id;
            // The Troops reference is taken over directly, while ConstructionInfo is merged
            // through UpdatableUtils.
            Troops = other.Troops;
            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo, null);
        }

        public int CalcHash()
        {
            int hash = Id.GetHashCode();
            hash = hash * 397 ^ (Troops != null ? Troops.GetHashCode() : 0);
            hash = hash * 397 ^ (ConstructionInfo != null ? ConstructionInfo.CalcHash() : 0);
            return hash;
        }

        #endregion methods
    }
}
