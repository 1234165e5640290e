/*
 * Builds the main scene from a Stormfall sector context and a VIP context, passing null as the
 * third base argument.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.ViewModel.Stormfall.Controls.MainScene
{
    public class StormfallMainSceneContext : MainSceneContext
    {
        public StormfallMainSceneContext() : base(new Sector.StormfallSectorContext(), new MainSceneVipContext(), null) { }
    }
}
