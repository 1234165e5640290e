/*
 * Supplies a new StormfallMainSceneContext as the main scene's context each time GetContext is
 * called.
 */
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Stormfall.Controls.MainScene;

namespace Assets.Mobile.Views.Stormfall.MainScene
{
    public class StormfallMainSceneView : MainSceneView
    {
        protected override MainSceneContext GetContext()
        {
            return new StormfallMainSceneContext();
        }
    }
}
