/*
 * Tower state of an alliance: occupied tower ids, troop stats nested under two long keys, tower
 * levels, lists of members permitted to return troops, occupied territory figures and influence
 * points. Update copies every field from other and then passes the new occupied tower list and the
 * user's alliance id to the location notes.
 */
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceTowerData : IUpdatable<AllianceTowerData>
    {
        [Json("t")]
        public List<long> OccupiedTowerIds;
        [Json("s")]
        public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUserTroopsStats;
        [Json("l")]
        public Dictionary<long, int> TowerLevels;
        [Json("p")]
        public List<long> MembersPermittedToReturnTowerTroops;
        [Json("ts")]
        public List<long> MemberPermittedToReturnTroopsFromSlots;
        [Json("r")]
        public double OccupiedTeritory;
        [Json("u")]
        public double OccupiedTeritoryPure;
        [Json("f")]
        public double InfluencePoints;

        public void Update(UserEditGuard user, AllianceTowerData other)
        {
            OccupiedTowerIds = other.OccupiedTowerIds;
            TowerUserTroopsStats = other.TowerUserTroopsStats;
            TowerLevels = other.TowerLevels;
            MembersPermittedToReturnTowerTroops = other.MembersPermittedToReturnTowerTroops;
            MemberPermittedToReturnTroopsFromSlots = other.MemberPermittedToReturnTroopsFromSlots;
            OccupiedTeritory = other.OccupiedTeritory;
            OccupiedTeritoryPure = other.OccupiedTeritoryPure;
            InfluencePoints = other.InfluencePoints;
            // Runs after OccupiedTowerIds is replaced, so the location notes receive other's list
            // and not the previous one.
            AppModel.LocationNotes.UpdateAllianceOwner(OccupiedTowerIds, user.Alliance.Id);
        }

        public int CalcHash()
        {
            return 0;
        }
    }
}
