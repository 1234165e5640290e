/*
 * Disables a bound inner context while this component is disabled, and enables it again when the
 * component is re-enabled, unless a signal arrived in between. Bind finds the target context and
 * subscribes OnChange to the bool signal property when one is found.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;

namespace Assets.Core.Views.Base.Common.Bindings
{
    public class ContextActivityBinding : Binding
    {
        public BindingPath SignalPath;
        private IContext _target;
        private Property<bool> _signal;
        private bool _reseted;
        private bool _originalEnabled;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref SignalPath);
        }

        protected override void Bind()
        {
            _target = GetContext(Path).FindInnerContext(Path, this);
            _signal = FindProperty<bool>(SignalPath);
            if (_signal != null) _signal.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            _target = null;
            Unsubscribe(ref _signal);
        }

        /// <summary>
        /// A signal while the component is disabled marks the context as reset, which cancels the
        /// later re-enable.
        /// </summary>
        protected override void OnChange()
        {
            if (!enabled)
            {
                _reseted = true;
            }
            base.OnChange();
        }
        
        protected void OnDisable()
        {
            if (_target == null || !_target.Enabled) return;

            _originalEnabled = true;
            _target.Disable();
        }

        /// <summary>
        /// Re-enables only a context this binding disabled itself; both flags are then cleared for
        /// the next cycle.
        /// </summary>
        protected override void OnEnabled()
        {
            if (_target != null && !_reseted && _originalEnabled)
            {
                _target.Enable();
            }

            _reseted = false;
            _originalEnabled = false;
        }
    }
}
