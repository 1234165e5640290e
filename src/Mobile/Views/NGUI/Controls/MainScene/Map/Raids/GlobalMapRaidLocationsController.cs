/*
 * Binds raid location contexts to GlobalMapRaidLocationView instances through the generic item
 * controller and adds no behavior of its own.
 */
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Raids
{
    public class GlobalMapRaidLocationsController : NGUIGlobalMapItemsController<GlobalMapRaidLocationView, GlobalMapRaidLocationContext> { }
}
