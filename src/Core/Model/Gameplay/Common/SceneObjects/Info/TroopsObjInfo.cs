/*
 * Holds the troop count of one object. Update copies the count from another instance, and CalcHash
 * is the count's hash, so equal counts hash alike.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Common.SceneObjects.Info
{
    public class TroopsObjInfo : IUpdatable<TroopsObjInfo>
    {
        [Json.Json("c")]        
        public long Count;
        
        public void Update(UserEditGuard user, TroopsObjInfo other)
        {
            Count = other.Count;
        }

        public int CalcHash()
        {
            return Count.GetHashCode();
        }
    }
}
