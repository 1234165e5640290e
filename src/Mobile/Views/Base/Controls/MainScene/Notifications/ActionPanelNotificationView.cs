/*
 * Notification view for the Navigation layer. Bind and OnEnabled both go through OnBind, where
 * _isSubscribed makes repeated calls subscribe only once. Unbind clears the flag, unsubscribes and
 * closes any shown notification, so the next bind subscribes again.
 */
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Notifications
{
	public class ActionPanelNotificationView : NotificationBaseView
	{
        public override bool IsOnLayer(LayerId layerId)
        {
            return layerId == LayerId.Navigation;
        }
	    
        public override void Bind()
        {
            OnBind();
        }

        protected override void OnEnabled()
        {
            OnBind();
        }

        public override void Unbind()
	    {
            if (Context == null)
            {
                return;
            }
            
            _isSubscribed = false;
            UnSubscribeView();
            Close(false);
        }

        private bool _isSubscribed;
        private void OnBind()
        {
            // A null Context leaves the flag false, so a later call can try again.
            if (_isSubscribed || Context == null)
            {
                return;
            }

            SubscribeView();
            StartCoroutine(DelayTryDequeueNotification());
            _isSubscribed = true;
        }
	}
}
