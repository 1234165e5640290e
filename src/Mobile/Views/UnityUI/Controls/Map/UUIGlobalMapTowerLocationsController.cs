/*
 * Tower location controller built on UUITowerMapItemsController, which adds the static
 * IsTowersMode check.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
    public class UUIGlobalMapTowerLocationsController : UUITowerMapItemsController<UUIGlobalMapTowerLocationView, GlobalMapTowerLocationContext>
    {
    }
}
