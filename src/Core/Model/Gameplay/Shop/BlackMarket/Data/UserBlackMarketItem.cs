/*
 * One black market item owned by a user: its per-user id, item type, time added, and bought and
 * expirable flags. Update copies all five fields from another copy, and CalcHash folds all five
 * into one number with the 397 multiply-xor pattern.
 */
using System;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class UserBlackMarketItem : IUpdatable<UserBlackMarketItem>
    {
        [Json.Json("d")]
        public long Id;

        [Json.Json("i")]
        public BlackMarketItemId TypeId;

        [Json.Json("t")]
        public DateTime? TimeAdded;

        [Json.Json("p")]
        public bool IsBought;

        [Json.Json("e")]
        public bool IsExpirable;

        public UserBlackMarketItem(long id, int typeId, bool isBought)
        {
            Id = id;
            TypeId = (BlackMarketItemId)typeId;
            // Uses server time when the app model is active and the local UTC clock otherwise, so
            // an item created before startup still gets a timestamp. The constructor never sets
            // IsExpirable, so it stays false.
            TimeAdded = AppModel.IsActive ? AppModel.ServerTime.UtcNow : DateTime.UtcNow;
            IsBought = isBought;
        }

        public void Update(UserEditGuard user, UserBlackMarketItem other)
        {
            Id = other.Id;
            TypeId = other.TypeId;
            TimeAdded = other.TimeAdded;
            IsBought = other.IsBought;
            IsExpirable = other.IsExpirable;
        }

        public int CalcHash()
        {
            var result = Id.GetHashCode();
            result = (result * 397) ^ TypeId.GetHashCode();
            result = (result * 397) ^ IsBought.GetHashCode();
            result = (result * 397) ^ IsExpirable.GetHashCode();
            result = (result * 397) ^ TimeAdded.GetHashCode();
            return result;
        }
    }
}
