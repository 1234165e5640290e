/*
 * Notification display phases: None (0), Opening, Display and Closing.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum NotificationDisplayState { None, Opening, Display, Closing }
}
