/*
 * Applies a hue, saturation and value triple to this object, driving either an IHsvChangeable
 * component or a UIWidget found on the same object, with IHsvChangeable preferred when both exist.
 * OnStart finds the targets, seeds Presets with the current HSV if it is empty, and then calls
 * Execute. Execute takes the selected preset, adjusts it by the Active or Disabled state, and
 * hands it to SetHsv. SetHsv tweens the value or sets it at once. OnDisable can stop a running
 * tween and return the state to Normal.
 */
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Rendering;
using Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
	public class HsvController : HsvControllerBase
	{
		#region Fields

		private TweenHsv _tweenHsv;
		protected UIWidget _sprite;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Reads from IHsvChangeable first and then from the widget. It throws when neither is set,
		/// which is the case before OnStart has resolved them.
		/// </summary>
		protected override Vector3 CurrentHsv
		{
			get
			{
				if (_hsvChangeable != null)
				{
					return _hsvChangeable.CurrentHsv;
				}
				if (_sprite)
				{
					return _sprite.Hsv;
				}
				throw new System.InvalidOperationException("HsvController Not initialized");
			}
		}

		#endregion Properties

		#region Implementation

		protected override void OnStart()
		{
			_sprite = GetComponent<UIWidget>();
			_hsvChangeable = GetComponent(typeof(IHsvChangeable)) as IHsvChangeable;
			if (_sprite == null && _hsvChangeable == null)
			{
				throw new System.InvalidOperationException("HsvController needs UISprite or IHsvChangeable implementation");
			}

			// Seeding with the current HSV gives index 0 a preset, so the first Execute keeps the
			// object's starting colour.
			if (Presets == null)
				Presets = new System.Collections.Generic.List<Vector3>();

			if (Presets.Count == 0)
			{
				Presets.Add(CurrentHsv);
			}

			Execute();
		}

		protected override void InitStates()
		{
			// Each state pairs an HSV vector with one add mode per component, and ModifyValues
			// applies them to the preset.
			Active = new HsvState(new Vector3(0, 1.2f, 1.2f), HsvState.HsvAddMode.Relative, HsvState.HsvAddMode.Multiply, HsvState.HsvAddMode.Multiply);
			Disabled = new HsvState(new Vector3(0, 0, 0), HsvState.HsvAddMode.Relative, HsvState.HsvAddMode.Absolute, HsvState.HsvAddMode.Relative);
		}

		/// <summary>
		/// Applies the HSV value of the current preset, modified by the current state.
		/// </summary>
		public override void Execute()
		{
			// If the preset index is out of range, for example index 3 with one preset, the live
			// HSV is used as the base.
			var newHsv = CurrentPresetIndex >= 0 && CurrentPresetIndex < Presets.Count
				? Presets[CurrentPresetIndex]
				: CurrentHsv;

			HsvState theState = null;
			switch (State)
			{
				case ChangableState.Normal:
					break;
				case ChangableState.Active:
					theState = Active;
					break;
				case ChangableState.Disabled:
					theState = Disabled;
					if (_tweenHsv)
					{
						// Removing the tween means no running animation can overwrite the disabled
						// colour.
						DestroyImmediate(_tweenHsv);
					}
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}

			if (theState != null)
			{
				ModifyValues(ref newHsv, theState);
			}

			// The tween request is used once and then cleared, so later calls apply the value
			// instantly unless a tween is requested again.
			SetHsv(newHsv, _isTween);

			_isTween = false;
			_isDirty = false;
		}


		protected override void SetHsv( Vector3 hsv, bool tweened )
		{
			// Stopping first keeps an older tween from writing over the new value.
			if ( _tweenHsv )
			{
				_tweenHsv.Stop();
			}

			if ( _hsvChangeable != null )
			{
				if ( tweened )
				{
					_hsvChangeable.SetHsv( _hsvChangeable.CurrentHsv, hsv, TweenDuration, null );
				}
				else
				{
					_hsvChangeable.SetHsv( hsv );
				}
			}
			else if ( _sprite != null )
			{
				if ( tweened )
				{
					_tweenHsv = TweenHsv.Begin( gameObject, TweenDuration, hsv );
				}
				else
				{
					_sprite.Hsv = hsv;
				}
			}
		}

		protected override void OnDisable()
		{
			// This only acts when a sprite tween was created and ResetStateOnDisable is set.
			if ( _tweenHsv == null || !ResetStateOnDisable)
			{
				return;
			}

			_tweenHsv.Stop();

			_tweenHsv.ResetOnEnable = true;

			SetStateAndForceTweenState(ChangableState.Normal, false);
		}

		#endregion Implementation

	}
}
