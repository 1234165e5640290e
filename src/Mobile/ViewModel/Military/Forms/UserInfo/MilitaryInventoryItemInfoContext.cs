/*
 * When this item info context is destroyed, it opens a follow-up popup chosen by the
 * powdering-denied flag: either the construction availability popup for the item, or an inventory
 * action confirmation set up for powdering.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Military.Forms.UserInfo
{
    public class MilitaryInventoryItemInfoContext : Base.Forms.UserInfo.InventoryItemInfoContext
    {
        public MilitaryInventoryItemInfoContext()
        {
        }

        public override void OnDestroy()
        {
            if (_powderingDenied)
            {
                AppViewModel.Popups.Open(Core.ViewModel.PopupType.ConstructionAvailabilityPopup, new ConstructionAvailabilityContext.State
                {
                    CurrentSceneObjectRef = _item
                });
                // The availability popup gets no callback, so the action is finished here right
                // away.
                OnActionFinished();
            }
            else
            {
                // OnActionFinished is handed to the confirmation popup, so finishing waits on that
                // popup instead of running here.
                AppViewModel.Popups.Open(Core.ViewModel.PopupType.InventoryActionConfirmationPopup, new InventoryActionConfirmationPopupContext.State
                {
                    ItemId = _artifactId,
                    IsPowdering = true,
                    OnActionFinished = OnActionFinished
                });
            }
        }
    }
}
