/*
 * Binds mine location contexts to GlobalMapLocationView instances through the generic item
 * controller and adds no behavior of its own.
 */
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Mines
{
    public class GlobalMapLocationsController : NGUIGlobalMapItemsController<GlobalMapLocationView, GlobalMapLocationContext> { }
}
