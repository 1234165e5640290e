/*
 * Boost kinds: BoostWithCrystals (0), BoostWithItems, FreeBoost and HelpRequest.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum BoostTypes
    {
        BoostWithCrystals,
        BoostWithItems,
        FreeBoost,
        HelpRequest,
    }
}
