using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.NotificationPopup;
using Assets.Mobile.Views.Base.Controls.MainScene.Notifications;

namespace Assets.Mobile.Views.Base.Helpers
{
    /// <summary>
    /// A notification counts as clickable only when the rules object exists and does not allow that
    /// notification type.
    /// </summary>
    public class NotificationEditorHelpers : INotificationsHelper
    {
        public bool IsNotificationClickable(UiNotificationTypeId notificationTypeId)
        {
            return SingletonBehavior<UINotificationRules>.Instance != null &&
                   !SingletonBehavior<UINotificationRules>.Instance.CheckIsNotificationAllowed(notificationTypeId);
        }
    }
}
