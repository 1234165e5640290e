using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class UserCitySkinData : IUpdatable<UserCitySkinData>
    {
        [JsonAttribute("p")]
        public List<int> PurchasedSkinTypeIds;

        [JsonAttribute("c")]
        public int CurrentSkinTypeId;

        [JsonAttribute("d")]
        public DateTime LastPurchaseTime;

        [JsonAttribute("t")]
        public TemporarySectorSkinData TemporarySectorSkinData;

        /// <summary>
        /// The purchased list and the temporary skins are taken by reference from the incoming data. OnSkinChanged fires
        /// only when the current skin id actually changes.
        /// </summary>
        public void Update(UserEditGuard user, UserCitySkinData other)
        {
            PurchasedSkinTypeIds = other.PurchasedSkinTypeIds;
            LastPurchaseTime = other.LastPurchaseTime;
            TemporarySectorSkinData = other.TemporarySectorSkinData;

            if (UpdatableUtils.Update(ref CurrentSkinTypeId, other.CurrentSkinTypeId))
            {
                user.Sector.OnSkinChanged.Enqueue();
            }
        }

        public int CalcHash()
        {
            // The fields are mixed in a fixed order, so reordering these lines changes every hash.
            int hash = CurrentSkinTypeId;
            hash = hash*397 ^ LastPurchaseTime.GetHashCode();
            hash = hash*397 ^ UpdatableUtils.CalcHash(PurchasedSkinTypeIds, o => o);
            return hash;
        }
    }
}
