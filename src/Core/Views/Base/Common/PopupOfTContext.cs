using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common
{
    /// <summary>
    /// A popup that makes its own TContext in Awake and gives the context its close action.
    /// </summary>
    public abstract class Popup<TContext> : Popup
        where TContext : class, IContext, IPopupContext, new()
    {
        public new TContext Context
        {
            get { return (TContext) base.Context; }
        }

        /// <summary>
        /// Sealed so that every subclass gets a fresh TContext before the base Awake runs.
        /// </summary>
        protected sealed override void Awake()
        {
            base.Context = new TContext();
            base.Awake();
        }

        protected override void UpdateContextState(object state)
        {
            // The close action is set before the state is applied, so the context can close the
            // popup while handling it.
            Context.SetCloseAction(Close);
            base.UpdateContextState(state);
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Context.OnClosed();
        }
    }
}
