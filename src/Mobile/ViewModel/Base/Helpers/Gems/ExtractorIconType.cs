/*
 * Four extractor icon kinds, with Lvl1To8 as 0, the default.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers.Gems
{
    public enum ExtractorIconType{
        Lvl1To8,
        Lvl1To12,
        Destroyer,
        FreeExtractor
    }
}
