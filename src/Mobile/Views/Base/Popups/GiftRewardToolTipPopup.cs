/*
 * Opens and closes the gift-reward tooltip popup for a caller-supplied specification. TryOpen
 * stores the specification in the inherited static Specification and opens
 * PopupType.GiftRewardToolTipPopup with a state whose Quest is the specification's quest
 * reference. Close closes that popup type and leaves the stored specification unchanged.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public abstract class GiftRewardToolTipPopup<TSpec> : TooltipBasePopup<GiftRewardToolTipPopupContext, TSpec>
        where TSpec : class, GiftRewardToolTipPopup<TSpec>.IGiftRewardSpecification
    {
        public interface IGiftRewardSpecification : IItemSpecification
        {
            UserRef<QuestState> State { get; set; }
        }

        public override PopupType Type
        {
            get { return PopupType.GiftRewardToolTipPopup; }
        }
        public static void TryOpen(TSpec specification)
        {
            // This is assigned before the null check, so a null specification clears the previous
            // one and opens nothing.
            Specification = specification;
            if (specification == null)
                return;


            AppViewModel.Popups.Open(PopupType.GiftRewardToolTipPopup, new GiftRewardToolTipPopupContext.State
                {
                    Quest = specification.State,
                });
        }

        public static void Close()
        {
            AppViewModel.Popups.Close(PopupType.GiftRewardToolTipPopup);
        }
    }

}
