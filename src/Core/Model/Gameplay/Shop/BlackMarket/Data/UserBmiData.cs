/*
 * Pairs an item type id with an optional expiry date.
 */
using System;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class UserBmiData
    {
        [Json.Json("i")]
        public int TypeId;

        [Json.Json("t")]
        public DateTime? ExpiryDate;

        public UserBmiData(int typeId, DateTime? expireDate)
        {
            TypeId = typeId;
            ExpiryDate = expireDate;
        }

        /// <summary>
        /// Type ids must match, and the two dates must either both be null or both be set and
        /// equal. A null date never equals a set one, even DateTime.MinValue, because HasValue is
        /// compared as well.
        /// </summary>
        public bool Equals(UserBmiData obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return TypeId == obj.TypeId && ExpiryDate.GetValueOrDefault() == obj.ExpiryDate.GetValueOrDefault() && ExpiryDate.HasValue == obj.ExpiryDate.HasValue;
        }
    }
}
