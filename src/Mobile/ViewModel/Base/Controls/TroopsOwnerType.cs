/*
 * Troop owners: Own (0, the default), Foreign, Hybridator and InventoryStorage.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public enum TroopsOwnerType
    {
        Own,
        Foreign,
        Hybridator,
        InventoryStorage
    }
}
