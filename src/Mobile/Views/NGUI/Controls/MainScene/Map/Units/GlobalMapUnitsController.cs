/*
 * Manages global map unit views through the generic NGUI map items controller and adds no
 * behaviour of its own.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Units
{
    public class GlobalMapUnitsController : NGUIGlobalMapItemsController<GlobalMapUnitView, BaseGlobalMapUnitContext>
    {
    }
}
