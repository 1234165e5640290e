using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Animations.ProgressAnimatorModifiers;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings
{
    /// <summary>
    /// Runs a progress from its current value to 1 over the seconds left that are bound at Path.
    /// The IProgressAnimatorModifier components on this object set the value and speed for each
    /// new time left, and are told when the time is up; they animate AnimatedObject.
    /// </summary>
    public class ProgressAnimator : Binding
    {
        private readonly NumericPropertiesHelper _helper = new NumericPropertiesHelper();
        private Property _leftTimeProperty;
        private Animation _animatedObject;
        private float _leftTime;
        private float _value;
        private float _speed;
        /// <summary>
        /// Starts finished so Update does nothing until the first time left arrives.
        /// </summary>
        private bool _finished = true;

        public Animation AnimatedObject
        {
            get { return _animatedObject; }
            set
            {
                _animatedObject = value;
                // Only the modifiers present at this moment receive the object; modifiers added
                // later do not.
                foreach (var modifier in GetComponents<IProgressAnimatorModifier>())
                {
                    modifier.AnimatedGameObject = value != null ? value.gameObject : null;
                }
            }
        }

        protected override void Bind()
        {
            _leftTimeProperty = FindProperty(Path);
            if (_leftTimeProperty == null || !_helper.UpdateGetter(_leftTimeProperty))
            {
                _leftTimeProperty = null;
                return;
            }
            Subscribe(_leftTimeProperty);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _leftTimeProperty);
        }

        protected override void OnChange()
        {
            if (_leftTimeProperty == null)
            {
                return;
            }

            // Every new time left restarts the countdown from that value.
            _leftTime = (float) _helper.GetValue();
            _finished = false;
            // The first modifier that accepts sets value and speed. When none accepts, the
            // previous value and speed carry on.
            foreach (var modifier in GetComponents<IProgressAnimatorModifier>())
            {
                float value;
                float speed;
                if (modifier.Modify(_leftTime, _value, out value, out speed))
                {
                    _value = value;
                    _speed = speed;
                    break;
                }
            }
            base.OnChange();
        }

        protected void Update()
        {
            if (_finished)
            {
                return;
            }

            // The value is capped at 1 while the countdown runs on. E.g. value 0.2 and speed 0.5
            // per second give 0.7 after one second.
            _value = Mathf.Min(1f, _value + _speed * Time.deltaTime);
            _leftTime -= Time.deltaTime;
            if (_leftTime > 0f)
            {
                return;
            }

            _finished = true;
            foreach (var modifier in GetComponents<IProgressAnimatorModifier>())
            {
                // The time passed is zero or below: how far the last frame went past the end.
                modifier.OnFinish(_leftTime);
            }
        }
    }
}
