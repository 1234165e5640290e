/*
 * When enabled, sends the configured discount type ids to its DiscountSimpleContext, together with
 * MainType only if UseOnlyMainType is set.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Mobile.ViewModel.Base.Controls.Discounts;

namespace Assets.Mobile.Views.Base.Controls
{
    public class SimpleDiscountView : BaseView<DiscountSimpleContext>
    {
        [DiscountInt]
        public List<int> DiscountTypes;
        public bool UseOnlyMainType;
        public StaticDiscountTypeId MainType = StaticDiscountTypeId.BlackMarket;

        protected override void OnEnabled()
        {
            // With no context or no list, nothing is sent and the context keeps its previous
            // settings.
            if (Context != null && DiscountTypes != null)
            {
                // The nullable cast lets the conditional yield null when UseOnlyMainType is off,
                // so no main type is passed.
                Context.Set(DiscountTypes, UseOnlyMainType ? (StaticDiscountTypeId?) MainType : null);
            }
        }
    }
}
