using System.Collections.Generic;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// Slot holding one child context that can be swapped. Bindings that resolve a path through it
    /// are updated when the value changes, and the slot passes Enable and Disable on to its value.
    /// </summary>
    public abstract class VariableContext : IContext, IDynamicContext
    {
        private readonly List<IBinding> _dependencies = new List<IBinding>();
        private bool _enabled;

        public event VariableContextChangeDelegate OnChange;

        public abstract IContext BaseValue { get; }

        public bool Enabled
        {
            get { return _enabled; }
        }

        void IContext.Enable()
        {
            if (_enabled)
                return;
            _enabled = true;
            if (BaseValue != null)
                BaseValue.Enable();
        }

        void IContext.Disable()
        {
            if (!_enabled)
                return;
            _enabled = false;
            if (BaseValue != null)
                BaseValue.Disable();
        }

        public System.Delegate FindCommand(IBindingPath path, IBinding binding)
        {
            return BaseValue != null ? BaseValue.FindCommand(path, binding) : null;
        }

        public Property FindProperty(IBindingPath path, IBinding binding)
        {
            return BaseValue != null ? BaseValue.FindProperty(path, binding) : null;
        }

        public IContextCollection FindCollection(IBindingPath path, IBinding binding)
        {
            return BaseValue != null ? BaseValue.FindCollection(path, binding) : null;
        }

        public void AddBindingDependency(IBinding binding)
        {
            if (binding == null || _dependencies.Contains(binding))
                return;
            _dependencies.Add(binding);
        }

        /// <summary>
        /// Forgets the bindings, so the next value change updates none of them.
        /// </summary>
        public void ClearBindingDependencies()
        {
            _dependencies.Clear();
        }

        /// <summary>
        /// Moves the enabled state from the old value to the new one, then notifies as
        /// Property does.
        /// </summary>
        protected void OnValueChanged(IContext oldValue)
        {
            if (_enabled)
            {
                if (oldValue != null)
                    oldValue.Disable();
                if (BaseValue != null)
                    BaseValue.Enable();
            }

            if (OnChange != null)
                OnChange();

            if (_dependencies.Count == 0)
                return;

            var dependsCache = _dependencies.ToArray();
            _dependencies.Clear();

            foreach (var binding in dependsCache)
            {
                try
                {
                    binding.UpdateContext();
                }
                catch (UnityEngine.MissingReferenceException)
                {
                }
            }
        }
    }
}
