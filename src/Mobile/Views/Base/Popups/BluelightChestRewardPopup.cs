/*
 * Abstract tooltip-style reward popup for a blue light chest, parameterised by a specification
 * type that carries the black market item id.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public abstract class BluelightChestRewardPopup<TSpec> : TooltipBasePopup<BluelightChestRewardPopupContext, TSpec>
        where TSpec : class, BluelightChestRewardPopup<TSpec>.IBluelightSpecification
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.BluelightChestRewardPopup; } }

        public static void TryOpen(TSpec specification)
        {
            // The specification is stored in the shared static slot even when null, which clears
            // it; only a non-null one opens the popup, passing its BlackMarketItemId in the state.
            TooltipBasePopup<TSpec>.Specification = specification;
            if (specification != null)
            {
                AppViewModel.Popups.Open(PopupType.BluelightChestRewardPopup, new BluelightChestRewardPopupContext.State
                {
                    BlackMarketItemId = specification.BlackMarketItemId
                });
            }
        }
        /// <summary>
        /// Closes by popup type and leaves the stored specification in place.
        /// </summary>
        public static void Close()
        {
            AppViewModel.Popups.Close(PopupType.BluelightChestRewardPopup);
        }

        public interface IBluelightSpecification : IItemSpecification
        {
            int BlackMarketItemId { get; set; }
        }
    }
}
