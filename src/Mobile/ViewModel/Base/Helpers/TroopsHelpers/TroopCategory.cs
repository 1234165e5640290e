/*
 * Troop categories: Regular (0), Strategy, Red and Mutant.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    public enum TroopCategory
    {
        Regular, Strategy, Red, Mutant
    }
}
