/*
 * Permission values per rank, both stored as ints. Update swaps in other's dictionary by reference
 * and, unlike the membership data, queues no event.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Map;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AlliancePermissionData : IUpdatable<AlliancePermissionData>
    {
        [Json("p")]
        public Dictionary<int, int> PermissionByRank;

        public void Update(UserEditGuard user, AlliancePermissionData other)
        {
            PermissionByRank = other.PermissionByRank;
        }

        public int CalcHash()
        {
            return 0;
        }
    }
}
