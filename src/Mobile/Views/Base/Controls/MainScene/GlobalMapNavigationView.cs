/*
 * Puts its go-home button into the shared MainSceneView.Modules on awake and clears it on destroy.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.Views.Base.Controls.MainScene
{
    public class GlobalMapNavigationView : GlobalMapBaseView
    {
        public GlobalMapGoHomeButtonBase GoHomeButton;

        protected override void OnAwake()
        {
            MainSceneView.Modules.GoHomeButton = GoHomeButton;
        }

        protected override void OnDestroyed()
        {
            MainSceneView.Modules.GoHomeButton = null;
        }
    }
}
