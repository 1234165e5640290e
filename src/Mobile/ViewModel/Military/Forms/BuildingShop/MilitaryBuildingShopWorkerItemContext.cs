using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;

namespace Assets.Mobile.ViewModel.Military.Forms.BuildingShop
{
    /// <summary>
    /// Worker row of the military construction availability popup. Like the popup's own buy
    /// button, it closes the popup before the worker is bought and used.
    /// </summary>
    public class MilitaryBuildingShopWorkerItemContext : BuildingShopWorkerItemContext
    {
        protected override void ProcessWorker()
        {
            AppViewModel.Popups.Close(PopupType.ConstructionAvailabilityPopup);
            base.ProcessWorker();
        }
    }
}
