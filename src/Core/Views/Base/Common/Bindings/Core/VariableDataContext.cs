/*
 * Data context whose context can be replaced at runtime, pushing each change to the BaseBinding
 * components found on this GameObject and its children.
 */
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    public class VariableDataContext : DataContext
    {
        private List<BaseBinding> _bindings;
        protected virtual bool UpdateBindingsOnContextUpdate { get { return false; } }

        public virtual void SetContext(IContext c)
        {
            // Setting the same context again is ignored unless a subclass asks for a full refresh.
            if (Context == c && !UpdateBindingsOnContextUpdate)
                return;

            Context = c;
            UpdateContext();
        }

        protected virtual void UpdateContext()
        {
            UpdateBindings();
            if (Context == null)
            {
                foreach (var b in _bindings)
                {
                    b.ResetContext();
                }
            }
            else
            {
                foreach (var b in _bindings)
                {
                    b.UpdateContext();
                }
            }
        }

        private void UpdateBindings()
        {
            bool updated = _bindings != null;

            if (_bindings == null)
            {
                _bindings = new List<BaseBinding>();
            }

            if (!updated || UpdateBindingsOnContextUpdate)
            {
                _bindings.Clear();
                // Includes inactive objects; the list is built on the first update and reused
                // after that unless the refresh flag is set, so bindings added later are not seen.
                GetComponentsInChildren(true, _bindings);
            }
        }
    }
}
