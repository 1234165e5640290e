/*
 * A discount tab that hands its inspector-set list of discount types to its context.
 */
using System;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Mobile.ViewModel.Base.Controls.Discounts;

namespace Assets.Mobile.Views.Base.Controls
{
    public class DiscountTabView : BaseView<DiscountTabContext>
    {
        #region inspection

        [DiscountInt]
        public List<Int32> DiscountTypes;
        #endregion

        protected override void OnEnabled()
        {
            // The list is pushed again on every enable. Nothing happens if there is no context or
            // no list.
            if (Context != null && DiscountTypes != null)
            {
                Context.Set(DiscountTypes);
            }
        }
    }
}
