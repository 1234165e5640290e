/*
 * Buys a building: the constructor builds a purchasable building object for the given type and
 * slot and sets it up as a "Buy" command, optionally instant. PreEdit runs the base edit and then
 * places that object in the sector. Undo runs the base undo and then removes the same object
 * instance.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyBuildingCmd: BuildingCmd
    {
        public BuyBuildingCmd(SceneObjectType type, int slotId, bool instantBuy = false)
        {
            var obj = SceneObjectFactory.MakeBuyingBuilding(type, slotId);
            Init("Buy", new Input
            {
                SceneObject = obj,
                BuyInstantly = instantBuy
            });
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            base.PreEdit(user, input);
            // The object created in the constructor is placed here, and Undo removes that same
            // instance.
            user.Sector.PlaceObject(input.SceneObject);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            base.Undo(user, input);
            user.Sector.RemoveSceneObject(input.SceneObject);
            return false;
        }
    }
}
