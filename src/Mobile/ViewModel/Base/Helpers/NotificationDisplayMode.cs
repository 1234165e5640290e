/*
 * Notification mode: InterruptionForbidden (0, the default) or InterruptionAllowed.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum NotificationDisplayMode
    {
        InterruptionForbidden, InterruptionAllowed
    }
}
