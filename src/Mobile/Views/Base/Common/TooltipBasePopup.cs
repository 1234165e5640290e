/*
 * Base for tooltip popups that stay on screen for a limited time held in a specification. The
 * specification is a static property, so it is shared by every instance using the same
 * specification type. Destroying any such tooltip clears it for all of them. The two-parameter
 * subclass creates its own context on Awake and wires the popup's Close into that context.
 */
using Assets.Core.Views.Base.Common;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Common
{
    public abstract class TooltipBasePopup<TSpec> : Core.Views.Base.Common.Popup, ITooltip
         where TSpec : class, IItemSpecification
    {
        protected static TSpec Specification { get; set; }

        protected virtual void Start()
        {
            // When the tooltip is not available it logs an error and closes at once instead of
            // preparing.
            if (IsAvailable)
                Preparation();
            else
            {
                Debug.LogError("not right call of TooltipBasePopup");
                Close(false);
            }
        }

        protected virtual void Update()
        {
            if (!IsAvailable)
                return;
            // LifeTime is counted down by the frame time. For example, 0.5 seconds at 60 frames
            // per second lasts about 30 frames before the tooltip closes.
            Specification.LifeTime -= Time.deltaTime;
            if (Specification.LifeTime <= 0)
                Close(false);
        }

        /// <summary>
        /// Because Specification is static, clearing it here also clears it for other open tooltips
        /// of the same specification type.
        /// </summary>
        protected virtual void ResetItem()
        {
            Specification = null;
        }

        protected virtual void Preparation() {}

        protected override void OnDestroy()
        {
            ResetItem();
            base.OnDestroy();
        }

        public abstract bool IsAvailable { get; }
    }

    public abstract class TooltipBasePopup<TContext, TSpec> : TooltipBasePopup<TSpec>
        where TContext : class, Core.ViewModel.Common.Contextes.Core.IContext, Core.ViewModel.Common.Contextes.IPopupContext, new()
        where TSpec : class, IItemSpecification
    {
        public new TContext Context
        {
            get { return (TContext) base.Context; }
        }

        /// <summary>
        /// The context must exist before the base Awake runs, so it is created first.
        /// </summary>
        protected sealed override void Awake()
        {
            base.Context = (Core.ViewModel.Common.Contextes.Core.IContext) new TContext();
            base.Awake();
        }

        protected sealed override void UpdateContextState(object state)
        {
            // The context gets the close action before the state is applied, so it can close the
            // popup while handling that state.
            Context.SetCloseAction(Close);
            base.UpdateContextState(state);
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            // The context is told about the close only after the base close handling has run.
            Context.OnClosed();
        }
    }
}
