/*
 * Passed to AnimateOpenForm and AnimateCloseForm as the open or close method; Clean is 0.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public enum FormOpenMethod
    {
        Clean,
        PrevPage,
        NextPage
    }
}
