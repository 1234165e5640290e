/*
 * Military quest panel for the main scene. It differs from its base only in the my-items button
 * context that the overridden factory hands to the base.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Buttons;
namespace Assets.Mobile.ViewModel.Military.Controls.MainScene {
    public class MilitaryMainSceneQuestsContext : Assets.Mobile.ViewModel.Base.Controls.MainScene.MainSceneQuestsContext {
        public MilitaryMainSceneQuestsContext() {
        }

        /// <summary>
        /// The military variant of the button replaces the base one here.
        /// </summary>
        protected override MyItemsButtonContext GetMyItemsButtonContext() {
            return new MilitaryMyItemsButtonContext();
        }
    }
}
