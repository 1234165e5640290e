/*
 * Drives a notification's open and close states through a size tween, plays a sound and forwards
 * swipes as the base Swiped event.
 */
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;
using Assets.Core.Views.UnityUI.Common.Swipe;
using Assets.Core.Views.UnityUI.Sound;
using Assets.Mobile.Views.Base.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Misc
{
	[AddComponentMenu("Braredex/Binding/UUI Notification Tween")]
	public class UUINotificationTween : NotificationBaseTween
	{
		public UUITweenSizeDelta Tween;
		public UUISwipeController SwipeController;
		public UnityEngine.Events.UnityEvent OnFinished;

		[System.NonSerialized]
		private UUIPlaySound _playSound;

		/// <summary>
		/// A missing tween or swipe controller is only logged, but a missing UUIPlaySound throws.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();

			if (Tween == null)
			{
				Log.Error("NguiNotificationTweenBinding: TweenHeight in NULL");
			}

			_playSound = gameObject.GetComponent<UUIPlaySound>();
			if (_playSound == null)
			{
				throw new System.NullReferenceException("Game object for NotificationPopup must containe UUIPlaySound");
			}

			if (SwipeController == null)
			{
				Log.Debug("NguiNotificationTweenBinding: SwipeController in NULL");
			}
		}

		/// <summary>
		/// With no tween, the base OnEnable is skipped too. The finish callback is added on every
		/// enable, and OnDisable clears the tween's subscribers.
		/// </summary>
		protected override void OnEnable()
		{
			if (Tween == null)
			{
				return;
			}

			if (OnFinished != null)
			{
				Tween.AddOnFinished(OnFinished.Invoke, false);
			}

			if (SwipeController != null)
			{
				SwipeController.Swiped += OnSwiped;
			}

			base.OnEnable();
		}

		protected override void OnDisable()
		{
			if (Tween == null)
			{
				return;
			}

			Tween.Stop();
			Tween.Reset();
			Tween.ClearSubscribers();

			if (SwipeController != null)
			{
				SwipeController.Swiped -= OnSwiped;
			}

			base.OnDisable();
		}

		/// <summary>
		/// Any swipe direction counts as a dismissal.
		/// </summary>
		private void OnSwiped(UUISwipeController.Directions direction)
		{
			if (Swiped != null)
			{
				Swiped();
			}
		}

		/// <summary>
		/// Without a tween, values are dropped, so the state handlers below never run with a null
		/// Tween.
		/// </summary>
		protected override void SetNewValue(int value)
		{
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
			Tween.Play();
		}

		protected override void OnClosingState()
		{
			Tween.PlayReverse();
		}

		protected override void OnPlaySound()
		{
			if (_playSound != null)
			{
				_playSound.Play();
			}
		}
	}
}
