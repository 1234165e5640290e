/*
 * Item groups 0 to 6 by position; Sword = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum InventoryItemGroup : int
	{
		Sword = 0,
		Helmet,
		Shield,
		ChestArmor,
		Gloves,
		Boots,
		Ring
	}
}
