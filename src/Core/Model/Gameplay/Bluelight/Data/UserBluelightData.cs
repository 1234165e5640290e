/*
 * Top-level bluelight data: states keyed by event id, carried-over points and the last event id.
 * Update merges the dictionary through UpdatableUtils.UpdateAll, giving a callback that enqueues
 * the entry on Bluelight.OnOpened and null for the two remaining callbacks. It then copies the two
 * scalars.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Bluelight.Data {
    public class UserBluelightData : IUpdatable<UserBluelightData> {
        [JsonAttribute("d")]
        public Dictionary<long, BluelightState> BluelightByEventIds;

        [JsonAttribute("p")]
        public double PointsOverflow;

        [JsonAttribute("l")]
        public long LastBluelightEventId;

        public void Update(UserEditGuard user, UserBluelightData other) {
            UpdatableUtils.UpdateAll<long, BluelightState>(user, ref BluelightByEventIds, other.BluelightByEventIds, (u, k, e) => u.Bluelight.OnOpened.Enqueue(e), null, null);
            PointsOverflow = other.PointsOverflow;
            LastBluelightEventId = other.LastBluelightEventId;
        }

        public int CalcHash() {
            var hash = PointsOverflow.GetHashCode();
            hash = hash*397 ^ LastBluelightEventId.GetHashCode();
            // The dictionary contributes 0 when null. Otherwise UpdatableUtils.CalcHash combines
            // each entry as key hash * 397 xor value hash.
            hash = hash*397 ^ (BluelightByEventIds != null ? UpdatableUtils.CalcHash(BluelightByEventIds, kvp => kvp.Key.GetHashCode()*397 ^ kvp.Value.GetHashCode()) : 0);
            return hash;
        }
    }
}
