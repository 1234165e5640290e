/*
 * Four static bonus tiers, with Silver as 0, the default.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum StaticBonusType
    {
        Silver,
        Gold,
        Platiunum,
        Greatest
    }
}
