/*
 * One notification kind, RefreshLocation = 1; the default 0 matches none.
 */
namespace Assets.Core.Model.Gameplay.AutoRefresh.ServerNotifications
{
    public enum UserNotificationType
    {
        RefreshLocation = 1
    }
}
