/*
 * Items controller pairing sector views with GlobalMapSectorContext; no added behaviour.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public class UUIGlobalMapSectorsController : UUIGlobalMapItemsController<UUIGlobalMapSectorView, GlobalMapSectorContext>
	{
		
	}
}
