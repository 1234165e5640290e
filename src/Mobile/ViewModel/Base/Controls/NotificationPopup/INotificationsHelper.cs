/*
 * Tells whether a notification of a given type is clickable.
 */
using Assets.Core.Model.Gameplay.Misc;

namespace Assets.Mobile.ViewModel.Base.Controls.NotificationPopup
{
    public interface INotificationsHelper
    {
        bool IsNotificationClickable(UiNotificationTypeId notificationTypeId);
    }
}
