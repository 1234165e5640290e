/*
 * Extract gem popup kinds: NoExtractors (0), ExtractorsExist and FreeExtract.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers.Gems
{
    public enum ExtractGemPopupType{
        NoExtractors,
        ExtractorsExist,
        FreeExtract
    }
}
