using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base.Controls.MainScene.Notifications;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Popups.Misc
{
    /// <summary>
    /// Base for notification animations: maps the view's integer state to one virtual hook per
    /// display state.
    /// </summary>
    public abstract class NotificationBaseTween : MonoBehaviour
    {
        public NotificationBaseView NotificationView;
        public Action Swiped;

        /// <summary>
        /// The logger is keyed to this base class, not to the concrete subclass.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected virtual void OnAwake()
        {
            if (this.NotificationView == null)
            {
                Log.Error("NotificationBaseTweenBinding: ref to NotificationView is null");
            }
        }

        /// <summary>
        /// Subscribes on enable and unsubscribes on disable, so a disabled notification gets no
        /// state changes.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (this.NotificationView != null)
            {
                this.NotificationView.OnStateChanged += this.SetNewValue;
            }
        }

        protected virtual void OnDisable()
        {
            if (this.NotificationView != null)
            {
                this.NotificationView.OnStateChanged -= this.SetNewValue;
            }

            // Stops running tween coroutines so an animation never continues on a disabled object.
            this.StopAllCoroutines();
        }

        protected virtual void SetNewValue(int value)
        {
            // Ignores ids outside NotificationDisplayState, logging only at debug level.
            if (value < 0 || !Enum.IsDefined(typeof(NotificationDisplayState), value))
            {
                Log.Debug("NotificationTweenBinding: NotificationDisplayState with id == " + value + "was not found");
                return;
            }

            var state = (NotificationDisplayState)value;

            switch (state)
            {
                case NotificationDisplayState.None:
                    OnNoneState();
                    break;

                case NotificationDisplayState.Opening:
                    OnOpeningState();
                    break;

                case NotificationDisplayState.Display:
                    // The sound plays only when the main scene manager exists and its sound
                    // setting is on; the display hook runs either way.
                    if (AppViewModel<MainSceneManager>.Impl != null && (bool) AppViewModel<MainSceneManager>.Impl
                                                                        .Context.IsSoundEnabled)
                    {
                        OnPlaySound();
                    }

                    OnDisplayState();
                    break;

                case NotificationDisplayState.Closing:
                    OnClosingState();
                    break;
            }
        }

        protected virtual void OnNoneState()
        {
        }

        protected virtual void OnOpeningState()
        {
        }

        protected virtual void OnDisplayState()
        {
        }

        protected virtual void OnClosingState()
        {
        }

        protected virtual void OnPlaySound()
        {
        }
    }
}
