/*
 * Base views for sector popups: the non-generic class exposes the popup's SectorPopupType, and the
 * generic class gives each instance a new TContext in Awake.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common
{
    public abstract class SectorPopup : BaseView
    {
        public abstract SectorPopupType Type { get; }
    }

    public abstract class SectorPopup<TContext> : SectorPopup
        where TContext: class, IContext, new()
    {
        public TContext Context
        {
            get { return (TContext)base.Context; }
        }

        protected sealed override void Awake()
        {
            // Context is assigned before base.Awake runs so that base initialization can use it;
            // the sealed override stops subclasses from skipping this step.
            base.Context = new TContext();
            base.Awake();
        }
    }
}
