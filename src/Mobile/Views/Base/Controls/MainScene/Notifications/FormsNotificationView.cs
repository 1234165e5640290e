/*
 * Notification view for the Forms layer that switches a camera on only while a notification is
 * shown. Bind looks the camera up once among the parent and its children, then subscribes and
 * tries a queued notification a frame later. Unbind unsubscribes and closes. Both skip this work
 * when Context is null.
 */
using Assets.Core.ViewModel.Common.Navigation;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Notifications
{
	public class FormsNotificationView : NotificationBaseView
    {
        private Camera _notificationCamera;

        public override bool IsOnLayer(LayerId layerId)
        {
            return layerId == LayerId.Forms;
        }

        public override void Bind()
        {
            
            if (!_notificationCamera)
            {
                // If no active Camera is found, this returns null and the open and close hooks
                // leave cameras alone. A later Bind searches again.
                _notificationCamera = FindCamera();
            }

            if (Context == null)
            {
                return;
            }

            SubscribeView();
            StartCoroutine(DelayTryDequeueNotification());
        }

        public override void Unbind()
        {
            if (Context == null)
            {
                return;
            }
            UnSubscribeView();
            Close(false);
        }

        protected override void NotificationOpened()
        {
            base.NotificationOpened();
            if (_notificationCamera)
            {
                _notificationCamera.enabled = true;        
            }
        }

        protected override void NotificationClosed()
        {
            base.NotificationClosed();
            if (_notificationCamera)
            {
                _notificationCamera.enabled = false;        
            }
        }
        
        private Camera FindCamera()
        {
            var parent = gameObject.transform.parent.gameObject;
            return parent.GetComponentInChildren<Camera>();
        }
	}
}
