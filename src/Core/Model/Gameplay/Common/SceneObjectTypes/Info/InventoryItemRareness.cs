/*
 * Four rareness levels 0 to 3; Common = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum InventoryItemRareness : int
	{
		Common = 0,
		Uncommon,
		Rare,
		Epic
	}
}
