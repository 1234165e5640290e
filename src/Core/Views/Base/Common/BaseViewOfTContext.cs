using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common
{
    /// <summary>
    /// A view that makes its own TContext in Awake.
    /// </summary>
    public abstract class BaseView<TContext> : BaseView where TContext : IContext, new()
    {
        public new TContext Context
        {
            get { return (TContext) base.Context; }
        }

        protected override void Awake()
        {
            base.Context = new TContext();
            base.Awake();
        }
    }
}
