/*
 * Action panel notification view that reports itself as belonging to the Notification layer and no
 * other.
 */
using Assets.Mobile.Views.Base.Controls.MainScene.Notifications;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.Views.Military.Controls.MainScene
{
    public class MilitaryNotificationView : ActionPanelNotificationView
    {
        public override bool IsOnLayer(LayerId layerId)
        {
            return layerId == LayerId.Notification;
        }
    }
}
