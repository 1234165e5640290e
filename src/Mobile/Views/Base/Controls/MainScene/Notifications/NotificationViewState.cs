/*
 * Notification view state: Enabled (0, the default) or Disabled.
 */
namespace Assets.Mobile.Views.Base.Controls.MainScene.Notifications
{
    public enum NotificationViewState
    {
        Enabled, Disabled
    }
}
