/*
 * Opens and closes the flag-items tooltip popup for a caller-supplied specification. TryOpen
 * stores the specification in the inherited static Specification, then opens
 * PopupType.FlagItemsPopup.
 */
using System;
using System.Collections.Generic;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public abstract class FlagItemsPopup<TSpec> : TooltipBasePopup<FlagItemsPopupContext, TSpec>
        where TSpec : class, FlagItemsPopup<TSpec>.IFlagsSpecification
    {
        public interface IFlagsSpecification : IItemSpecification
        {
            Dictionary<int, int> FlagsByCategory { get; set; }
        }

        public override PopupType Type
        {
            get { return PopupType.FlagItemsPopup; }
        }

        public static void TryOpen(TSpec specification)
        {
            // This is set before the null check, so null clears the stored specification and
            // nothing opens.
            Specification = specification;
            if (specification == null)
                return;


            // The FlagsByCategory dictionary itself is passed as the open argument, with no state
            // wrapper, unlike the chest and gift tooltips.
            AppViewModel.Popups.Open(PopupType.FlagItemsPopup, specification.FlagsByCategory);
        }

        public static void Close()
        {
            AppViewModel.Popups.Close(PopupType.FlagItemsPopup);
        }
    }

}
