/*
 * Base for notification animations. While enabled, it listens to its NotificationBaseView's
 * state-change event, turns the int into a NotificationDisplayState and calls the matching virtual
 * hook, which subclasses override to animate. The Display state first calls a sound hook when the
 * main scene view model exists and has sound enabled. Disabling unsubscribes and stops this
 * object's coroutines.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.Views.Base.Controls.MainScene.Notifications;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Misc
{
    public abstract class NotificationBaseTween : MonoBehaviour
    {
        public Action Swiped;
        /// <summary>
        /// Static, so every subclass logs under the NotificationBaseTween type.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod()).DeclaringType);
        public NotificationBaseView NotificationView;

        /// <summary>
        /// Only logs a missing view reference; the enable and disable handlers then skip the event.
        /// </summary>
        protected virtual void OnAwake()
        {
            if (NotificationView == null)
            {
                Log.Error("NotificationBaseTweenBinding: ref to NotificationView is null");
            }
        }

        protected virtual void OnEnable()
        {
            if (NotificationView != null)
            {
                NotificationView.OnStateChanged += SetNewValue;
            }
        }

        /// <summary>
        /// Unsubscribing here pairs with OnEnable, so a re-enabled object holds a single
        /// subscription; stopping coroutines halts any tween still running.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (NotificationView != null)
            {
                NotificationView.OnStateChanged -= SetNewValue;
            }
            StopAllCoroutines();
        }

        protected virtual void SetNewValue(int value)
        {
            // Values outside the enum, such as -1 or an undefined id, are logged at debug level
            // and ignored.
            if (value < 0 || !Enum.IsDefined(typeof(NotificationDisplayState), value))
            {
                Log.Debug("NotificationTweenBinding: NotificationDisplayState with id == " + value + "was not found");
                return;
            }
            var s = (NotificationDisplayState) value;
            switch (s)
            {
                case NotificationDisplayState.None:
                    OnNoneState();
                    break;
                case NotificationDisplayState.Opening:
                    OnOpeningState();
                    break;
                case NotificationDisplayState.Display:
                    if (AppViewModel<MainSceneManager>.Impl != null && AppViewModel<MainSceneManager>.Impl.Context.IsSoundEnabled)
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

        /// <summary>
        /// The default hooks do nothing, so a subclass overrides only the states it animates.
        /// </summary>
        protected virtual void OnNoneState()
        { }

        protected virtual void OnOpeningState()
        { }

        protected virtual void OnDisplayState()
        { }

        protected virtual void OnClosingState()
        { }

        protected virtual void OnPlaySound()
        { }
    }
}
