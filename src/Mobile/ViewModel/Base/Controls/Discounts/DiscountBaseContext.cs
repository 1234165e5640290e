/*
 * Base for discount views. It takes a list of static discount type ids, gathers those currently
 * active for the user, and passes them to FillInfo. Set stores the ids and marks the context
 * dirty. The sealed Refresh computes the list and sets SeveralDiscountsActive before calling
 * FillInfo, so subclasses can read that flag. Subclasses set HasDiscount.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.Discounts
{
    public class DiscountBaseContext : RefreshableContext
    {
        private List<int> _typeIds;
        public readonly BoolProperty HasDiscount = new BoolProperty();
        public readonly BoolProperty SeveralDiscountsActive = new BoolProperty();

        public DiscountBaseContext()
        {
        }

        public void Set(List<int> typeIds)
        {
            // The list is stored as passed, not copied into a new list.
            _typeIds = typeIds;
            MarkAsDirty();
        }

        protected sealed override void Refresh(UserReadGuard user)
        {
            var discounts = GetActiveDiscounts(user);
            // A null list counts as no discounts.
            SeveralDiscountsActive.Set(discounts != null && discounts.Count > 1);
            FillInfo(user, discounts);
        }

        protected virtual void FillInfo(UserReadGuard user, List<DiscountInfo> discounts)
        {
        }

        private List<DiscountInfo> GetActiveDiscounts(UserReadGuard user)
        {
            // Null or empty ids give null, not an empty list, so FillInfo overrides must handle
            // null.
            if (_typeIds == null || _typeIds.Count == 0)
            {
                return null;
            }
            List<DiscountInfo> discounts = null;
            foreach (var typeId in _typeIds)
            {
                var staticDiscountTypeId = (StaticDiscountTypeId) typeId;
                var discount = user.GlobalEvents.StaticDiscounts.Get(staticDiscountTypeId);

                if (!IsDiscountAwailable(user, discount, staticDiscountTypeId))
                {
                    continue;
                }

                // The list is created only when the first discount passes, so null means none
                // passed.
                discounts = discounts ?? new List<DiscountInfo>();
                discounts.Add(new DiscountInfo(discount, staticDiscountTypeId));
            }
            return discounts;
        }

        private static bool IsDiscountAwailable(UserReadGuard user, Discount discount, StaticDiscountTypeId typeId)
        {
            // A discount must exist, and the user level must reach GlobalEventsRangeLevel; black
            // market discounts also need TroopsMinimalUserLevel. Example: level 10 with a range
            // level of 5 and a black market minimum of 15 drops only the black market discount.
            return discount != null && user.Experience.Level >= AppModel.Settings.Features.GlobalEventsRangeLevel &&
                   (typeId != StaticDiscountTypeId.BlackMarket || user.Experience.Level >= Core.Model.Gameplay.Static.StaticData.Current.BlackMarketData.TroopsMinimalUserLevel);
        }

        public class DiscountInfo
        {
            public Discount Discount;
            public StaticDiscountTypeId TypeId;

            public DiscountInfo(Discount discount, StaticDiscountTypeId typeId)
            {
                Discount = discount;
                TypeId = typeId;
            }
        }
    }
}
