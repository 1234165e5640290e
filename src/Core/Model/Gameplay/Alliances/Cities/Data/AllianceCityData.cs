/*
 * Holds the alliance city state kept with the user, plus extension methods that change its
 * resource balance. Update overwrites every field from a newer copy. AddResources and
 * SubstractResources both go through one private Add, which adjusts the balance and records each
 * change in the resources history.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityData : IUpdatable<AllianceCityData>
    {
        [Json("i")]
        public long? AllianceCityId;

        [Json("p")]
        public CityPermissions Permissions;

        [Json("s")]
        public AllianceResources Resources;

        [Json("t")]
        public AllianceResourcesHistory ResourcesHistory;

        [Json("u")]
        public List<long> PermittedUserIds;

        [Json("d")]
        public Dictionary<int, int> EnemyDowngrades;

        [Json("g")]
        public bool AllianceCityUpgrading;

        /// <summary>
        /// New instances start with empty collections and only the Rename permission.
        /// </summary>
        public AllianceCityData()
        {
            EnemyDowngrades = new Dictionary<int, int>();
            PermittedUserIds = new List<long>();
            Permissions = CityPermissions.Rename;
        }

        public void Update(UserEditGuard user, AllianceCityData other)
        {
            AllianceCityId = other.AllianceCityId;
            Permissions = other.Permissions;
            Resources = other.Resources;
            ResourcesHistory = other.ResourcesHistory;
            // The list, dictionary and AllianceResources are taken by reference, so later changes
            // to other's objects show here too.
            PermittedUserIds = other.PermittedUserIds;
            EnemyDowngrades = other.EnemyDowngrades;
            AllianceCityUpgrading = other.AllianceCityUpgrading;
        }

        public int CalcHash()
        {
            return 0;
        }
    }

    public static class AllianceCitiesDataExtensions
    {
        public static AllianceResourcesHistory.Item AddResources(this AllianceCityData data, AllianceResources resources)
        {
            return Add(data, resources);
        }

        public static AllianceResourcesHistory.Item SubstractResources(this AllianceCityData data,
            AllianceResources resources)
        {
            return Add(data, resources.Sign(-1));
        }

        /// <summary>
        /// An empty change returns null and creates nothing; otherwise a missing balance or history
        /// is created first. += builds a new AllianceResources object rather than changing the old
        /// one. Example: from a balance of 100 cash, subtracting 30 passes -30 here, giving 70 and
        /// a history item for -30.
        /// </summary>
        private static AllianceResourcesHistory.Item Add(this AllianceCityData data, AllianceResources resources)
        {
            if (resources.IsEmpty())
                return null;

            if (data.Resources == null)
                data.Resources = new AllianceResources();
            if (data.ResourcesHistory == null)
                data.ResourcesHistory = new AllianceResourcesHistory();

            data.Resources += resources;
            return data.ResourcesHistory.Add(resources);
        }
    }
}
