/*
 * Holds a user's black market purchase counters, counts by type and by id, and item boxes. Update
 * overwrites the counters and dictionaries from another copy and merges the boxes through
 * UpdatableUtils, raising static bonus notifications along the way. It then queues an
 * items-changed event. CalcHash folds the values into one number with the 397 multiply-xor
 * pattern.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket
{
    public class UserBlackMarketData : IUpdatable<UserBlackMarketData>
    {
        [Json.Json("l")]
        public long LastItemId;

        [Json.Json("sc")]
        public int StrategyTroopsPurchasesCount;

        [Json.Json("tc")]
        public int TroopsPurchasesCount;

        [Json.Json("dc")]
        public int DrawingsPurchasesCount;

        [Json.Json("bc")]
        public int BuildingsPurchasesCount;

        [Json.Json("cc")]
        public int CaravansCapacityPurchasesCount;

        [Json.Json("a")]
        public Dictionary<int, int> BoughtCountBySceneObjectTypeId;

        [Json.Json("pt")]
        public Dictionary<int, int> CountByBlackMarketPackType;

        [Json.Json("c")]
        public Dictionary<int, int> PurchaseCountById;

        [Json.Json("bdv")]
        public int BmiDataVersion;

        [Json.Json("bmi")]
        public Dictionary<int, BmiBox> BoxesItems;

        public void Update(UserEditGuard user, UserBlackMarketData other)
        {
            LastItemId = other.LastItemId;
            StrategyTroopsPurchasesCount = other.StrategyTroopsPurchasesCount;
            TroopsPurchasesCount = other.TroopsPurchasesCount;
            DrawingsPurchasesCount = other.DrawingsPurchasesCount;
            BuildingsPurchasesCount = other.BuildingsPurchasesCount;
            CaravansCapacityPurchasesCount = other.CaravansCapacityPurchasesCount;
            BoughtCountBySceneObjectTypeId = other.BoughtCountBySceneObjectTypeId;
            CountByBlackMarketPackType = other.CountByBlackMarketPackType;
            BmiDataVersion = other.BmiDataVersion;
            // Called with an old and a new box of the same type. It notifies only for types whose
            // static data has a static bonus pack, and only when the active count at the user's
            // normalization time grows: going from 1 to 2 notifies, while 2 to 2 or 2 to 1 does
            // not.
            Action<UserEditGuard, int, BmiBox, BmiBox> notifyBonusIfIncrease = (u, typeId, oldBox, newBox) =>
            {
                var bmItem = StaticData.Current.BlackMarketData.GetType(typeId);

                if (bmItem.StaticBonusPackData == null)
                {
                    return;
                }

                var prevCount = oldBox.GetAciveCount(u.Normalization.Time);
                var newCount = newBox.GetAciveCount(u.Normalization.Time);

                if (newCount <= prevCount)
                {
                    return;
                }

                u.Notifications.StaticBonusItemReceived(typeId);
            };

            // BoxesItems is passed by reference, so the utility can replace the dictionary itself.
            // The single-box callback notifies for a static bonus type when that box has at least
            // one active entry.
            UpdatableUtils.UpdateAll(user, ref BoxesItems, other.BoxesItems,
                (u, typeId, box) =>
                {
                    var bmItem = StaticData.Current.BlackMarketData.GetType(typeId);

                    if (bmItem.StaticBonusPackData == null)
                    {
                        return;
                    }

                    if (box.GetAciveCount(u.Normalization.Time) > 0)
                    {
                        u.Notifications.StaticBonusItemReceived(typeId);
                    }
                },
                null,
                notifyBonusIfIncrease);

            // Queued after the boxes are merged, so anything handling the event sees the final
            // state.
            user.BlackMarket.ItemsChanged.Enqueue();
        }

        public int CalcHash()
        {
            var result = StrategyTroopsPurchasesCount;
            result = (result * 397) ^ TroopsPurchasesCount;
            result = (result * 397) ^ DrawingsPurchasesCount;
            result = (result * 397) ^ BuildingsPurchasesCount;
            result = (result * 397) ^ CaravansCapacityPurchasesCount;
            // Each entry hashes as (key*397)^value, because * binds tighter than ^; key 2 with
            // value 5 gives 794^5 = 799.
            result = (result * 397) ^ UpdatableUtils.CalcHash(BoughtCountBySceneObjectTypeId, kvp => kvp.Key * 397 ^ kvp.Value);
            result = (result * 397) ^ (CountByBlackMarketPackType == null ? 0 : CountByBlackMarketPackType.GetHashCode());
            result = (result * 397) ^ (BoxesItems == null ? 0 : UpdatableUtils.CalcHash(BoxesItems, null));
            result = (result * 397) ^ BmiDataVersion;
            return result;
        }
    }
}
