/*
 * Base popups for tooltips that show an item specification for a limited time. The one-parameter
 * class keeps the specification in a static property, runs Preparation on Start when IsAvailable
 * holds (otherwise it logs and closes), and subtracts frame time from Specification.LifeTime each
 * frame, closing once it reaches zero. It clears the specification on destroy. The two-parameter
 * class creates its own TContext in Awake, gives the context the Close action whenever state is
 * updated, and tells the context after the popup has closed.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    public abstract class TooltipBasePopup<TSpec> : Popup, ITooltip where TSpec : class, IItemSpecification
    {
        /// <summary>
        /// Static, so there is one value per closed type TooltipBasePopup&lt;TSpec&gt;, shared by
        /// every instance with that TSpec; destroying any of them sets it to null.
        /// </summary>
        protected static TSpec Specification
        { get; set; }

        protected virtual void Start()
        {
            if (IsAvailable)
            {
                Preparation();
            }
            else
            {
                Debug.LogError("not right call of TooltipBasePopup");
                Close(false);
            }
        }

        protected virtual void Update()
        {
            if (IsAvailable == false)
            {
                return;
            }

            // With a LifeTime of 2 at 60 frames per second, the popup closes after about 120
            // frames.
            Specification.LifeTime -= Time.deltaTime;
            if (Specification.LifeTime <= 0)
            {
                Close(false);
            }
        }

        protected virtual void ResetItem()
        {
            Specification = null;
        }

        protected virtual void Preparation()
        {
        }

        protected override void OnDestroy()
        {
            ResetItem();
            base.OnDestroy();
        }

        /// <summary>
        /// Gates both Start and Update; subclasses decide when a specification is usable.
        /// </summary>
        public abstract bool IsAvailable
        { get; }
    }

    public abstract class TooltipBasePopup<TContext, TSpec> : TooltipBasePopup<TSpec>
        where TContext : class, IContext, IPopupContext, new() where TSpec : class, IItemSpecification
    {
        public TContext Context
        {
            get
            {
                // The cast holds because Awake stores a TContext before anything else can read it.
                return (TContext)base.Context;
            }
        }

        /// <summary>
        /// Sealed so subclasses cannot skip creating the context, which must exist before
        /// base.Awake runs.
        /// </summary>
        protected sealed override void Awake()
        {
            base.Context = new TContext();
            base.Awake();
        }

        protected sealed override void UpdateContextState(object state)
        {
            TContext context = Context;
            // The close action is set again on each state update, before the base handles the
            // state.
            context.SetCloseAction(Close);
            base.UpdateContextState(state);
        }

        protected override void OnClosed()
        {
            // The base closing logic runs first, then the context is notified.
            base.OnClosed();
            TContext context = Context;
            context.OnClosed();
        }
    }
}
