/*
 * Drives the HSV of an IHsvChangeable on the same GameObject from a base colour and a
 * ChangableState. Execute takes the selected preset or the current colour, adjusts it with the
 * Active or Disabled HsvState, and applies it directly or through a TweenHsv. OnStart must find
 * the changeable first, because CurrentHsv throws until then.
 */
using UnityEngine;
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Rendering;

namespace Assets.Core.Views.UnityUI.Common.Rendering
{
    public class HslController : HsvControllerBase
    {
        protected TweenHsv Tween;

        protected override void InitStates()
        {
            // Offsets for the two non-normal states, combined channel by channel by ModifyValues.
            Active = new HsvState(new Vector3(0, 0, 10), HsvState.HsvAddMode.Relative, HsvState.HsvAddMode.Absolute, HsvState.HsvAddMode.Absolute);
            Disabled = new HsvState(new Vector3(0, -100, 0), HsvState.HsvAddMode.Relative, HsvState.HsvAddMode.Absolute, HsvState.HsvAddMode.Relative);
        }

        public override void Execute()
        {
            // An out-of-range CurrentPresetIndex, including a negative one, falls back to the
            // changeable's current colour.
            var hsv = CurrentPresetIndex >= 0 && CurrentPresetIndex < Presets.Count? Presets[CurrentPresetIndex] : CurrentHsv;
            HsvState addState = null;
            switch (State)
            {
                case ChangableState.Normal:
                    break;
                case ChangableState.Active:
                    addState = Active;
                    break;
                case ChangableState.Disabled:
                    addState = Disabled;
                    break;
                default:
                    // Any ChangableState other than the three handled throws.
                    throw new System.ArgumentOutOfRangeException();
            }
            if (addState != null)
            {
                ModifyValues(ref hsv, addState);
            }

            SetHsv(hsv, _isTween);

            // Both flags are cleared after applying, so a tween request covers only this one
            // Execute.
            _isTween = false;
            _isDirty = false;
        }

        protected override Vector3 CurrentHsv
        {
            get
            {
                if (_hsvChangeable != null)
                {
                    return _hsvChangeable.CurrentHsv;
                }
                else
                {
                    throw new System.InvalidOperationException("HsvController not initialized");
                }
            }
        }

        protected override void OnStart()
        {
            _hsvChangeable = gameObject.GetComponent(typeof(IHsvChangeable)) as IHsvChangeable;
            if (_hsvChangeable == null)
            {
                throw new System.InvalidOperationException("HsvController not initialized");
            }
            // A TweenHsv is added only when the changeable has no tweener of its own. Otherwise
            // Tween stays null and tweened requests are applied at once.
            if (!_hsvChangeable.IsHaveOwnTweener)
            {
                Tween = gameObject.GetOrAddComponent<TweenHsv>(); 
            }

            if (Presets == null)
            {
                Presets = new System.Collections.Generic.List<Vector3>();
            }
            if (Presets.Count == 0)
            {
                // Guarantees at least one preset, the colour found at start, so preset 0 keeps the
                // original colour.
                Presets.Add(CurrentHsv);
            }

            Execute();
        }

        protected override void OnDisable()
        {
            // Without a Tween, or with ResetStateOnDisable off, disabling leaves the state as it
            // is. Otherwise the tween stops and the state is set to Normal with tweening off.
            if (Tween == null || !ResetStateOnDisable)
            {
                return;
            }
            Tween.Stop();
            SetStateAndForceTweenState(ChangableState.Normal, false);
        }

        protected override void SetHsv(Vector3 hsv, bool tweened)
        {
            // A running tween is stopped first so it cannot overwrite the new value. Unity's bool
            // test also treats a destroyed Tween as absent.
            if (Tween)
            {
                Tween.Stop();
            }
            if (_hsvChangeable == null)
            {
                return;
            }
            if (tweened)
            {
                if (Tween)
                {
                    Tween.Play(TweenDuration, hsv);
                }
                else
                {
                    _hsvChangeable.SetHsv(hsv);
                }
            }
            else
            {
                _hsvChangeable.SetHsv(hsv);
            }
        }

        protected override void ModifyValues(ref Vector3 hsv, HsvState additionalHsl)
        {
            hsv.x = ModifyValue(additionalHsl.HMode, hsv.x, additionalHsl.Hsv.x);
            hsv.y = ModifyValue(additionalHsl.SMode, hsv.y, additionalHsl.Hsv.y);
            hsv.z = ModifyValue(additionalHsl.VMode, hsv.z, additionalHsl.Hsv.z);
        }
    }
}
