/*
 * Opens and closes the chest-reward tooltip popup for a caller-supplied specification. TryOpen
 * stores the specification in the inherited static Specification, then opens
 * PopupType.ChestRewardPopup with a state that carries only the chest index.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public abstract class ChestRewardPopup<TSpec> : TooltipBasePopup<ChestRewardPopupContext, TSpec>
        where TSpec : class, ChestRewardPopup<TSpec>.IChestSpecification
    {
        public interface IChestSpecification : IItemSpecification
        {

            int ChestIndex { get; set; }
        }

        public override PopupType Type
        {
            get { return PopupType.ChestRewardPopup; }
        }

        public static void TryOpen(TSpec specification)
        {
            // This is assigned before the null check, so passing null clears the previous
            // specification and opens nothing.
            Specification = specification;
            if (specification == null)
                return;

            AppViewModel.Popups.Open(PopupType.ChestRewardPopup, new ChestRewardPopupContext.State
            {
                ChestIndex = specification.ChestIndex
            });
        }

        public static void Close()
        {
            AppViewModel.Popups.Close(PopupType.ChestRewardPopup);
        }
    }
}
