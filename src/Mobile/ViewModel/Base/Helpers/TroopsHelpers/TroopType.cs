/*
 * Troop types: Empty (0, the default), Regular, Strategy and SupportGroup.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    public enum TroopType
    {
        Empty, Regular, Strategy, SupportGroup
    }
}
