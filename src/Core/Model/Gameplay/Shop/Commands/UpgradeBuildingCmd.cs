/*
 * Upgrades an existing building by issuing the generic Buy command, with the current object and an
 * optional instant-purchase flag, through the BuildingCmd base.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Network;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
  public class UpgradeBuildingCmd : BuildingCmd
  {
    public UpgradeBuildingCmd(UserRef<SceneObject> sceneObjectRef, bool instantBuy = false)
    {
      using (var user = AppModel.ReadUser())
      {
        Init("Buy", new BuyCmd.Input
        {
          SceneObject = sceneObjectRef.Get(user),
          BuyInstantly = instantBuy
        });
      }
    }
  }
}
