using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;

namespace Assets.Core.Views.Base.Common.Bindings
{
    /// <summary>
    /// Runs DoAction each time the property at Path changes; binding alone does not run it.
    /// </summary>
    public abstract class TriggerBinding : Binding
    {
        private Property _trigger;

        protected override void Bind()
        {
            _trigger = FindProperty(Path);
            if (_trigger != null)
                _trigger.OnChange += OnTrigger;
        }

        protected override void Unbind()
        {
            if (_trigger != null)
                _trigger.OnChange -= OnTrigger;
            _trigger = null;
        }

        private void OnTrigger()
        {
            DoAction();
            OnChange();
        }

        protected abstract void DoAction();
    }
}
