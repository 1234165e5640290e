/*
 * Three levels of edit blocking: Unblocked (0, the default), ClickersBlocked and Blocked.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public enum UserEditState
    {
        Unblocked , 
        ClickersBlocked, 
        Blocked
    }
}
