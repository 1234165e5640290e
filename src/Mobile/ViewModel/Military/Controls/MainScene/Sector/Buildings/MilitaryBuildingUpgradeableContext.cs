/*
 * Upgradeable building context that embeds a free-boost clicker and points it at the same building
 * every time the base context subscribes to one.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector.Buildings
{
    internal class MilitaryBuildingUpgradeableContext : ExtendedBuildingUpgradeableContext
    {
        public readonly MilitaryBuildingFreeBoostClickerContext FreeBoostClicker =
            new MilitaryBuildingFreeBoostClickerContext();

        public MilitaryBuildingUpgradeableContext() : base()
        {
        }

        protected override void SubscribeBuilding(UserReadGuard user, SceneObject so)
        {
            base.SubscribeBuilding(user, so);
            FreeBoostClicker.Set(new UserRef<SceneObject>(user, so));
        }
    }
}
