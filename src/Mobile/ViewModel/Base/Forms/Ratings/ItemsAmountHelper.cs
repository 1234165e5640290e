/*
 * Ratings page size: 50 items per load. As a const it is inlined into callers.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public static class ItemsAmountHelper
    {
        public const int ItemsPerLoadAmount = 50;
    }
}
