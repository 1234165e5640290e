/*
 * Binds the generic map items controller to unit views and unit contexts.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map.Units
{
	public class UUIGlobalMapUnitsController : UUIGlobalMapItemsController<UUIGlobalMapUnitView, BaseGlobalMapUnitContext>
	{
	}
}
