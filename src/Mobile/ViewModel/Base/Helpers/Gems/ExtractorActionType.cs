/*
 * Extractor actions: Extract (0), GoToMarket, Destroy and FreeExtract.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers.Gems
{
    public enum ExtractorActionType
    {
        Extract,
        GoToMarket,
        Destroy,
        FreeExtract
    }
}
