/*
 * Drives an HSV colour from a base value plus a per-state adjustment. The setter methods only
 * record the new preset index or state and mark the component dirty. LateUpdate then runs Execute
 * at most once per frame while dirty. Execute uses the preset at CurrentPresetIndex when that
 * index is valid, otherwise the subclass's CurrentHsv. It then applies the Active or Disabled
 * adjustment channel by channel and hands the result to the subclass's SetHsv together with a
 * one-shot tween flag. Subclasses supply default states, the current colour, start and disable
 * handling, and how the colour is applied.
 */
using System;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    [DisallowMultipleComponent]
    public abstract class HsvControllerBase : StateController
    {
        [Serializable]
        public class HsvState
        {
            public HsvAddMode HMode;
            public HsvAddMode SMode;
            public HsvAddMode VMode;

            /// <summary>
            /// Default base value for a fresh state: hue 0, full saturation and value.
            /// </summary>
            public Vector3 Hsv = new Vector3(0f, 1f, 1f);

            public HsvState() { }

            public HsvState(Vector3 hsv, HsvAddMode hMode = HsvAddMode.Absolute, HsvAddMode sMode = HsvAddMode.Absolute, HsvAddMode vMode = HsvAddMode.Absolute)
            {
                Hsv = hsv;
                HMode = hMode;
                SMode = sMode;
                VMode = vMode;
            }

            /// <summary>
            /// How each adjustment channel combines with the base value; ModifyValue shows worked
            /// numbers.
            /// </summary>
            public enum HsvAddMode
            {
                Absolute,
                Relative,
                Multiply
            }
        }

        public float TweenDuration = 0.1f;

        public System.Collections.Generic.List<Vector3> Presets;

        public HsvState Active;

        public HsvState Disabled;

        public bool ResetStateOnDisable;

        protected bool _isDirty, _isTween;

        protected Assets.Core.Views.Base.Common.Rendering.IHsvChangeable _hsvChangeable;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so default states
        /// come from InitStates.
        /// </summary>
        protected void Reset()
        {
            InitStates();
        }

        protected abstract void InitStates();

        public override void Execute()
        {
            // An index of -1, or any index past the end of Presets, falls back to CurrentHsv.
            var hsv = CurrentPresetIndex < 0 || CurrentPresetIndex >= Presets.Count ? CurrentHsv : Presets[CurrentPresetIndex];

            HsvState additionalHsv = null;

            switch (State)
            {
                // Normal applies no adjustment and uses the base value unchanged.
                case ChangableState.Normal:
                    break;
                case ChangableState.Active:
                    additionalHsv = Active;
                    break;
                case ChangableState.Disabled:
                    additionalHsv = Disabled;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (additionalHsv != null)
                ModifyValues(ref hsv, additionalHsv);

            // The tween request is consumed here, so only the next application after a Force call
            // is tweened.
            SetHsv(hsv, _isTween);

            _isTween = false;
            _isDirty = false;
        }

        protected abstract Vector3 CurrentHsv { get; }

        protected void Start()
        {
            OnStart();
        }

        protected abstract void OnStart();

        protected abstract void OnDisable();

        protected void LateUpdate()
        {
            CheckAndRefresh();
        }

        /// <summary>
        /// Skips work when no setter ran since the last Execute.
        /// </summary>
        protected void CheckAndRefresh()
        {
            if (!_isDirty)
            {
                return;
            }

            Execute();
        }

        /// <summary>
        /// Unlike SetPresetAndForceTweenState, this logs a warning for an out-of-range index. It
        /// also marks dirty even when the index is unchanged, and it leaves the tween flag alone.
        /// </summary>
        public override void SetPreset(int index)
        {
            if (index >= Presets.Count || index < 0)
            {
                Debug.LogWarning(string.Format("ParamIndex is out of range! [value={0}] [count={1}]", index, Presets.Count), gameObject);
                return;
            }

            CurrentPresetIndex = index;
            MarkAsDirty();
        }

        /// <summary>
        /// Setting the current state again is a no-op.
        /// </summary>
        public override void SetState(ChangableState state)
        {
            if (State == state)
            {
                return;
            }

            State = state;
            MarkAsDirty();
        }

        /// <summary>
        /// A repeated or out-of-range index is ignored silently and does not set the tween flag.
        /// </summary>
        public override void SetPresetAndForceTweenState(int index, bool tween)
        {
            if (CurrentPresetIndex == index || index >= Presets.Count || index < 0)
            {
                return;
            }

            CurrentPresetIndex = index;
            _isTween = tween;
            MarkAsDirty();
        }

        public override void SetStateAndForceTweenState(ChangableState state, bool tweenHsv)
        {
            if (State == state)
            {
                return;
            }

            State = state;
            _isTween = tweenHsv;
            MarkAsDirty();
        }

        protected void MarkAsDirty()
        {
            _isDirty = true;
        }

        protected abstract void SetHsv(Vector3 hsv, bool tweened);

        /// <summary>
        /// Each of the three channels is combined independently, using its own mode.
        /// </summary>
        protected virtual void ModifyValues(ref Vector3 hsv, HsvState additionalHsv)
        {
            hsv.x = ModifyValue(additionalHsv.HMode, hsv.x, additionalHsv.Hsv.x);
            hsv.y = ModifyValue(additionalHsv.SMode, hsv.y, additionalHsv.Hsv.y);
            hsv.z = ModifyValue(additionalHsv.VMode, hsv.z, additionalHsv.Hsv.z);
        }

        /// <summary>
        /// Example with base 0.8 and bonus 0.5: Absolute gives 0.5, Relative gives 1.3, Multiply
        /// gives 0.4. No clamping is applied, so results can leave the 0–1 range.
        /// </summary>
        protected float ModifyValue(HsvState.HsvAddMode mode, float value, float bonus)
        {
            switch (mode)
            {
                case HsvState.HsvAddMode.Absolute:
                    return bonus;
                case HsvState.HsvAddMode.Relative:
                    return value + bonus;
                case HsvState.HsvAddMode.Multiply:
                    return value * bonus;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
