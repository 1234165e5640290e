/*
 * Holds one raid location as received in JSON and keeps it in step with newer server copies.
 * Update overwrites the type, time, position, level and story link without any event. It compares
 * Closed, Attacked, Strength and ALost, and enqueues LocationChanged only when one of those four
 * differs. CalcHash folds every stored field into one value. Type and KindId resolve the type id
 * through static data on each read.
 */
using System;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class RaidLocation : IMapObject, INote<long>, ICacheEntity<long>, IUpdatable<RaidLocation>
    {
        [Json("i")]
        public long Id { get; set; }
        [Json("t")]
        public RaidLocationTypeId TypeId;
        [Json("a")]
        public DateTime TimeAdded;
        [Json("f")]
        public bool Closed;
        [Json("m")]
        public MapPos MapPos;
        [Json("l")]
        public int Level;
        [Json("s")]
        public int Strength;
        [Json("o")]
        public long ALost;
        [Json("c")]
        public int Attacked;
        [Json("r")]
        public RaidLocationStoryInfo StoryInfo;

        /// <summary>
        /// Cached map id, built from Id on the first GetMapId call and reused after that.
        /// </summary>
        private MapId _mapId;

        #region Implementation of ICacheEntity<long>

        long ICacheEntity<long>.Key { get { return Id; } }

        #endregion

        #region Implementation of INote<long>

        public MapId GetMapId()
        {
            return _mapId ?? (_mapId = new MapId(Id));
        }

        #endregion

        /// <summary>
        /// Looked up again on every access; the result is not cached.
        /// </summary>
        public RaidLocationType Type { get { return StaticData.GetRaidLocationType(TypeId); } }
        public RaidLocationKindId KindId { get { return Type.KindId; } }
        /// <summary>
        /// Any non-null StoryInfo makes this a story location, and GetActiveRaidLocationsCount
        /// leaves such locations out.
        /// </summary>
        public bool IsStoryLocation { get { return StoryInfo != null; } }

        public void Update(UserEditGuard user, RaidLocation other)
        {
            TypeId = other.TypeId;
            TimeAdded = other.TimeAdded;
            MapPos = other.MapPos;
            Level = other.Level;
            StoryInfo = other.StoryInfo;

            var changed = false;
            // The |= operator does not short-circuit, so all four fields are updated even after
            // the first change is found.
            changed |= UpdatableUtils.Update(ref Closed, other.Closed);
            changed |= UpdatableUtils.Update(ref Attacked, other.Attacked);
            changed |= UpdatableUtils.Update(ref Strength, other.Strength);
            changed |= UpdatableUtils.Update(ref ALost, other.ALost);

            // A change to position, level or story link alone raises no event.
            if (changed) user.Raids.LocationChanged.Enqueue(this);

        }

        /// <summary>
        /// unchecked lets the multiply wrap on overflow. Null references contribute 0. StoryInfo
        /// is hashed by its story and step, so a new object with equal values gives the same hash.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                var result = Level;
                result = (result * 397) ^ Strength;
                result = (result * 397) ^ Attacked;
                result = (result * 397) ^ (int)TypeId;
                result = (result * 397) ^ Id.GetHashCode();
                result = (result * 397) ^ ALost.GetHashCode();
                result = (result * 397) ^ Closed.GetHashCode();
                result = (result * 397) ^ TimeAdded.GetHashCode();
                result = (result * 397) ^ (MapPos != null ? MapPos.GetHashCode() : 0);
                result = (result * 397) ^ (StoryInfo != null ? StoryInfo.StoryId * 397 ^ StoryInfo.StepId : 0);
                return result;
            }
        }
    }
}
