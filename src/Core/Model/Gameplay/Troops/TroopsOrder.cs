/*
 * One queued troop production order: the type id, the total and pending unit counts, the
 * construction info of the unit in progress, a FinishAll flag and optional boost data. It exposes
 * its construction info and static type through INConstructible for the construction logic. Update
 * copies another order's state and raises the factory's change event only when a count or
 * FinishAll actually changed. CalcHash combines the persisted fields except the boost data.
 */
using System;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class TroopsOrder : INConstructible, IUpdatable<TroopsOrder>
    {
        [JsonAttribute("i")]
        public long Id;

        [JsonAttribute("c")]
        public ConstructionObjInfo ConstructionInfo;

        [JsonAttribute("k")]
        public int TypeId;

        [JsonAttribute("t")]
        public long TotalCount;

        [JsonAttribute("p")]
        public long PendingCount;

        [JsonAttribute("f")]
        public bool FinishAll;

        /// <summary>
        /// The boosted remaining time
        /// </summary>
        [JsonAttribute("b")]
        public TimeSpan? BoostTime;

        /// <summary>
        /// The normalization time of starting of the boost. The boost will be applied in next normalization if is not specified.
        /// </summary>
        [JsonAttribute("n")]
        public DateTime? BoostNormalizationTime;

        public TroopsOrder(long id, int typeId, long count)
        {
            Id = id;
            TypeId = typeId;
            // Pending and total start equal; pending is the part still to be produced.
            PendingCount = count;
            TotalCount = count;
            ConstructionInfo = new ConstructionObjInfo();
        }


        #region INConstructible methods

        /// <summary>
        /// Explicit implementation, so the interface view and the public field refer to the same
        /// ConstructionInfo.
        /// </summary>
        ConstructionObjInfo INConstructible.ConstructionInfo
        {
            get { return ConstructionInfo; }
            set { ConstructionInfo = value; }
        }

        SceneObjectType INConstructible.Type
        {
            get { return StaticData.GetObjectType(TypeId); }
        }
        #endregion INConstructible methods

        public void Update(UserEditGuard user, TroopsOrder other)
        {
            // Boost fields are copied unconditionally and do not, by themselves, trigger the
            // change event.
            BoostTime = other.BoostTime;
            BoostNormalizationTime = other.BoostNormalizationTime;

            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo, null);
            // Each field update is attempted even after an earlier change, because |= does not
            // short-circuit.
            bool edited = false;
            edited |= UpdatableUtils.Update(ref TotalCount, other.TotalCount);
            edited |= UpdatableUtils.Update(ref FinishAll, other.FinishAll);
            edited |= UpdatableUtils.Update(ref PendingCount, other.PendingCount);
            if (edited)
            {
                user.Troops.Factory.OnTroopsOrderChanged.Enqueue(this);
            }
        }
       

        public int CalcHash()
        {
            int hash = Id.GetHashCode();
            hash = hash * 397 ^ TypeId;
            hash = hash * 397 ^ TotalCount.GetHashCode();
            hash = hash * 397 ^ PendingCount.GetHashCode();
            hash = hash * 397 ^ FinishAll.GetHashCode();
            // Boost fields are left out of the hash.
            hash = hash * 397 ^ (ConstructionInfo == null ? 0 : ConstructionInfo.CalcHash());
            return hash;
        }
    }
}
