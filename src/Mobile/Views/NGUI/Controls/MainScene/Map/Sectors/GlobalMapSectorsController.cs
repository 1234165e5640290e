/*
 * Creates sector views from sector contexts and renames each view after its context's map id
 * whenever the view is updated.
 */
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Sectors
{
    public class GlobalMapSectorsController : NGUIGlobalMapItemsController<NGUIGlobalMapSectorView, GlobalMapSectorContext>
    {

        protected override void OnViewUpdated(NGUIGlobalMapSectorView created, GlobalMapSectorContext cx)
        {
            created.gameObject.name = "Sector#" + cx.MapId;
        }
    }
}
