/*
 * Shows every active discount as its own DiscountInfoContext in a list.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.Discounts
{
    public class DiscountTabContext : DiscountBaseContext
    {
        public readonly ContextList<DiscountInfoContext> Discounts = new ContextList<DiscountInfoContext>();

        public DiscountTabContext()
        {
        }

        protected override void FillInfo(UserReadGuard user, List<DiscountInfo> discounts)
        {
            // Countdowns are hidden when several discounts are active. Each item's expiry marks
            // this context dirty, so the list is rebuilt.
            Discounts.Set(discounts == null
                ? null
                : discounts.Select(info => new DiscountInfoContext.State(info.Discount, MarkAsDirty, !SeveralDiscountsActive)));

            HasDiscount.Set(Discounts.Count > 0);
        }
    }
}
