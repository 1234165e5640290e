/*
 * Main scene view whose GetContext override builds and returns a new MilitaryMainSceneContext on
 * every call it receives.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Military.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene;

namespace Assets.Mobile.Views.Military {
    public class MilitaryMainSceneView : MainSceneView {
        protected override MainSceneContext GetContext() {
            return new MilitaryMainSceneContext();
        }
    }
}
