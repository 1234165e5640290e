/*
 * One occupation entry: which user is occupied, since when, at what coefficient, and when
 * resources were last collected. ResourcesCollected and CanBeCollected have no JsonAttribute and
 * live alongside the serialized fields. Update copies every field from another entry and raises
 * the per-user state event with this instance.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Occupation
{
    public class UserOccupationInfo : IUpdatable<UserOccupationInfo>
    {
        [JsonAttribute("i")]
        public long UserId;

        [JsonAttribute("o")]
        public DateTime OccupationStartTime;

        [JsonAttribute("f")]
        public double CollectionCoeff;

        [JsonAttribute("c")]
        public DateTime? LastCollectionTime;

        [JsonAttribute("r")]
        public ResourceTypeId ResourceTypeId;

        [JsonAttribute("s")]
        public OccupationState State;

        /// <summary>
        /// Initialised to an empty Resources so reads never see null until Update assigns another
        /// entry's object.
        /// </summary>
        public Resources ResourcesCollected = new Resources();
        public bool CanBeCollected;

        public void Update(UserEditGuard user, UserOccupationInfo other)
        {
            UserId = other.UserId;
            OccupationStartTime = other.OccupationStartTime;
            CollectionCoeff = other.CollectionCoeff;
            LastCollectionTime = other.LastCollectionTime;
            ResourceTypeId = other.ResourceTypeId;
            State = other.State;
            CanBeCollected = other.CanBeCollected;
            // Assigns the other entry's Resources object itself, so both entries then refer to the
            // same object.
            ResourcesCollected = other.ResourcesCollected;

            user.Occupation.OnUserOccupationStateChanged.Enqueue(this);
        }

        /// <summary>
        /// Hashes only the serialized fields, so changes to ResourcesCollected or CanBeCollected do
        /// not alter the value.
        /// </summary>
        public int CalcHash()
        {
            var hash = UserId.GetHashCode();
            hash = hash*397 ^ OccupationStartTime.GetHashCode();
            hash = hash*397 ^ CollectionCoeff.GetHashCode();
            hash = hash*397 ^ LastCollectionTime.GetHashCode();
            hash = hash*397 ^ (int) ResourceTypeId;
            hash = hash*397 ^ (int) State;
            return hash;
        }
    }
}
