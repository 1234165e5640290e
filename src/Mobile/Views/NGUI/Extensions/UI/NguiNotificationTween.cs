/*
 * Drives a notification popup by mapping the base class's states onto a TweenHeight: none stops
 * it, opening plays it forward and closing plays it in reverse, and the sound step plays the
 * AudioSource on the same object. Swipes from an optional SwipeController are forwarded to the
 * base Swiped event without their direction.
 */
using UnityEngine;
using Assets.Mobile.Views.Base.Misc;
using Assets.Core.Views.Base.Common.Swipe;

namespace Assets.Mobile.Views.NGUI.Extensions.UI
{
    [AddComponentMenu("Braredex/Binding/NGUI Notification Tween Binding")]
    public class NguiNotificationTween : NotificationBaseTween
    {
        public TweenHeight Tween;
        public SwipeController SwipeController;

        [System.NonSerialized] private AudioSource _audioSource;

        private void OnSwiped(SwipeController.Directions direction)
        {
            // Without directions
            if (Swiped != null)
            {
                Swiped();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribing on enable and unsubscribing on disable keeps a single handler registered
            // across repeated enables.
            if (SwipeController != null)
            {
                SwipeController.Swiped += OnSwiped;
            }
        }

        protected override void OnDisable()
        {
            if (SwipeController != null)
            {
                SwipeController.Swiped -= OnSwiped;
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            if (Tween == null)
            {
                Log.Error("NguiNotificationTweenBinding: TweenHeight in NULL");
            }
            // A missing AudioSource throws here, while a missing Tween or SwipeController is only
            // logged.
            _audioSource = gameObject.GetComponent<AudioSource>();
            if (_audioSource == null)
            {
                throw new System.NullReferenceException("Game object for NotificationPopup must containe AudioSource");
            }
            if (SwipeController == null)
            {
                Log.Debug("NguiNotificationTweenBinding: SwipeController in NULL");
            }
        }

        protected override void SetNewValue(int value)
        {
            // Without a tween, the value change is ignored and never reaches the base class.
            if (Tween == null)
            {
                return;
            }
            base.SetNewValue(value);
        }

        protected override void OnNoneState()
        {
            Tween.Stop();
        }

        protected override void OnOpeningState()
        {
            Tween.PlayForward();
        }

        protected override void OnClosingState()
        {
            Tween.PlayReverse();
        }

        protected override void OnPlaySound()
        {
            if (_audioSource != null)
            {
                _audioSource.Play();
            }
        }
    }
}
