/*
 * Items controller base for tower map items, adding a static check of the app-wide global map
 * mode.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
    public abstract class UUITowerMapItemsController<TView, TContext> : UUIGlobalMapItemsController<TView, TContext>
        where TView : UUIGlobalMapItemView<TContext>
        where TContext : GlobalMapItemContext
    {
        protected static bool IsTowersMode
        {
            get
            {
                // True only while GlobalMapMode holds 1; read from the main scene context on every
                // access, and the same for all instances.
                return AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.Value == 1;
            }
        }
    }
}
