/*
 * Extractor kinds: Extractor (0), Destroyer and FreeExtractor.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers.Gems
{
    public enum ExtractorType
    {
        Extractor,
        Destroyer,
        FreeExtractor
    }
}
