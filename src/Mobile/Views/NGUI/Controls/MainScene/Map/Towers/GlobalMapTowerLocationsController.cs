/*
 * Renames each tower location view as "Tower#" plus its context's map id whenever the inherited
 * controller reports the view updated; UpdateName does nothing while the view has no context.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Towers
{
    public class GlobalMapTowerLocationsController : TowerMapItemsController<GlobalMapTowerLocationView, GlobalMapTowerLocationContext>
    {
        /// <summary>
        /// Invokes when map tower view is updated.
        /// </summary>
        protected override void OnViewUpdated(GlobalMapTowerLocationView created, GlobalMapTowerLocationContext cx)
        {
            created.UpdateName();
        }
    }
}
