using System;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Sound;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
	/// <summary>
	/// Sprite press handler.
	/// </summary>
	public class PressHandler : MonoBehaviour, IClickHandler, IPressHandler, IPressHandlerWithLongPress
	{
		/// <summary>
		/// Long press tigger delay.
		/// </summary>
		public float LongPressDelay = 1f;

		/// <summary>
		/// The long press disabled flag.
		/// </summary>
		public bool LongPressDisabled;

		/// <summary>
		/// UI widget reference.
		/// </summary>
		public UIWidget Widget;

		/// <summary>
		/// Sound manager reference.
		/// </summary>
		public PlaySound SoundClipScript;

		/// <summary>
		/// Time elapsed since the press started, or null if no long press is pending.
		/// </summary>
		private float? _pressedTime;

		/// <summary>
		/// Whether a long press has been raised during the current press.
		/// </summary>
		private bool _longPressedOccured;

		/// <summary>
		/// Property to check/set if the click is assigned.
		/// </summary>
		/// <value><c>true</c> if click enabled; otherwise, <c>false</c>.</value>
		public bool ClickEnabled
		{
			// Turning clicks off turns this component off, stopping Update, and turns the widget
			// off too.
			get { return enabled; }
			set
			{
				enabled = value;
				if (Widget)
				{
					Widget.enabled = value;
				}
			}
		}

		/// <summary>
		/// Property to check/set long press event state.
		/// </summary>
		/// <value><c>true</c> if long press enabled; otherwise, <c>false</c>.</value>
		public bool LongPressEnabled
		{
			get { return !LongPressDisabled; }
			set { LongPressDisabled = !value; }
		}

		/// <summary>
		/// Click event.
		/// </summary>
		public event Action Clicked;

		/// <summary>
		/// Long press event.
		/// </summary>
		public event Action LongPressed;

		/// <summary>
		/// Press state changed event.
		/// </summary>
		public event Action<bool> Pressed;

		/// <summary>
		/// Sound manager property.
		/// </summary>
		/// <value>The name of the sound clip.</value>
		public SoundAsset ClickSound
		{
			get
			{
				if (SoundClipScript != null)
				{
					return SoundClipScript.SoundAsset;
				}
				return null;
			}
			set
			{
				if (SoundClipScript != null)
				{
					SoundClipScript.SoundAsset = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the long press sound.
		/// </summary>
		/// <value>The long press sound.</value>
		public AudioClip LongPressSound { get; set; }

		/// <summary>
		/// Sets target sprite dimensions and updates collider automatically.
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public void SetDimensions(int width, int height)
		{
			if (Widget != null)
			{
				Widget.SetDimensions(width, height);
			}
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		protected virtual void Update()
		{
			if (LongPressDisabled)
				return;

			if (_pressedTime.HasValue)
			{
				// The timer holds seconds accumulated from Time.deltaTime. With a delay of 1, the
				// long press fires on the first frame after about one second of holding.
				if (_pressedTime >= LongPressDelay)
				{
					_longPressedOccured = true;
					// Clearing the timer makes the long press fire once per press. The flag then
					// blocks the click on release.
					_pressedTime = null;
					RaiseOnLongPress();
				}
				else
					_pressedTime += Time.deltaTime;
			}
		}

		/// <summary>
		/// Raises the drag event.
		/// </summary>
		/// <param name="delta">The delta.</param>
		protected virtual void OnDrag(Vector2 delta)
		{
			if (LongPressDisabled)
				return;

			// Any drag cancels a pending long press. A click is still possible after that, because
			// the long-press flag stays false.
			CancelLongPress();
		}

		/// <summary>
		/// Raises the click event.
		/// </summary>
		protected void OnClick()
		{
			// A click is suppressed while the long press is still pending or after it has fired.
			// This relies on the release clearing the timer before the click arrives.
			if (!LongPressDisabled)
				if (_pressedTime.HasValue || _longPressedOccured)
					return;

			RaiseOnClick();
		}

		/// <summary>
		/// Raises the press event.
		/// </summary>
		/// <param name="isDown">isDown value.</param>
		protected virtual void OnPress(bool isDown)
		{
			if (isDown)
			{
				// Pressed listeners are notified even when long press is disabled.
				RaiseOnPress();
				if (LongPressDisabled)
					return;
				//	Start long press logic
				_longPressedOccured = false;
				_pressedTime = 0.0f;
			}
			else
			{
				RaiseOnRelease();
				if (LongPressDisabled)
					return;

				//	Trigger only if long press action in progress (<LongPressDelay time)
				if (_pressedTime.HasValue)
				{
					var val = _pressedTime.Value;
					_pressedTime = null;
					// This catches a release in the same frame the delay was reached, before
					// Update fired the long press.
					if (val >= LongPressDelay)
					{
						_longPressedOccured = true;
						RaiseOnLongPress();
					}
				}
			}
		}

		/// <summary>
		/// Cancels the long press action.
		/// </summary>
		protected void CancelLongPress()
		{
			_pressedTime = null;
		}

		/// <summary>
		/// Raises the on click event.
		/// </summary>
		private void RaiseOnClick()
		{
			if (ClickEnabled && Clicked != null)
				Clicked();
		}

		/// <summary>
		/// Raises the on long press event.
		/// </summary>
		private void RaiseOnLongPress()
		{
			if (!LongPressDisabled && LongPressed != null)
				LongPressed();
		}

		/// <summary>
		/// Raises the on press event.
		/// </summary>
		private void RaiseOnPress()
		{
			if (Pressed != null)
				Pressed(true);
		}

		/// <summary>
		/// Raises the on release event.
		/// </summary>
		private void RaiseOnRelease()
		{
			if (Pressed != null)
				Pressed(false);
		}
	}
}
