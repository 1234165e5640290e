/*
 * Shows one discount, the highest-valued active one, limited to a selected type when one is given,
 * through a nested DiscountInfoContext.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.Discounts
{
    public class DiscountSimpleContext : DiscountBaseContext
    {
        private StaticDiscountTypeId? _selectedTypeId;
        public readonly DiscountInfoContext Discount = new DiscountInfoContext();

        public DiscountSimpleContext()
        {

        }

        public void Set(List<int> typeIds, StaticDiscountTypeId? selectedTypeId)
        {
            _selectedTypeId = selectedTypeId;
            // The selected type is stored first because Set only marks the context dirty, and the
            // selection is read later during the refresh.
            Set(typeIds);
        }

        protected override void FillInfo(UserReadGuard user, List<DiscountInfo> discounts)
        {
            var discount = GetDiscount(discounts);

            HasDiscount.Set(discount != null);
            // Set even when no discount matched. MarkAsDirty as the expiry callback makes an
            // expired discount trigger a new search for the next one.
            Discount.Set(new DiscountInfoContext.State(discount, MarkAsDirty));
        }

        private Discount GetDiscount(IEnumerable<DiscountInfo> discounts)
        {
            if (discounts == null)
            {
                return null;
            }

            Discount discount = null;
            foreach (var info in discounts)
            {
                if (info == null)
                {
                    continue;
                }

                // Only a strictly greater value replaces the current pick, so ties keep the
                // earlier one. Example: A at 10 and B at 20 with A selected gives A's 10.
                if (discount == null || discount.Value < info.Discount.Value)
                {
                    if (_selectedTypeId != null && info.TypeId != _selectedTypeId)
                    {
                        continue;
                    }
                    discount = info.Discount;
                }
            }

            return discount;

        }
    }
}
