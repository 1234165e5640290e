/*
 * Holds a building's broken flag, local storage and last collection time as carried in JSON.
 * Update overwrites all three from another instance, and CalcHash folds them into one int.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects.Info
{
    public class BuildingObjInfo : IUpdatable<BuildingObjInfo>
    {
        [Json.Json("b")] public bool Broken;
        [Json.Json("s")] public Resources LocalStorage;
        [Json.Json("c")] public DateTime? LastTimeCollected;
        
        public void Update(UserEditGuard user, BuildingObjInfo other)
        {
            Broken = other.Broken;
            LocalStorage = other.LocalStorage;
            LastTimeCollected = other.LastTimeCollected;
        }

        public int CalcHash()
        {
            var result = Broken.GetHashCode();
            // Multiplying by 397 before each XOR spreads the earlier fields; a null storage
            // contributes 0.
            result = result*397 ^ ((LocalStorage == null) ? 0 : LocalStorage.GetHashCode());
            result = result * 397 ^ LastTimeCollected.GetHashCode();
            return result;
        }
    }
}
