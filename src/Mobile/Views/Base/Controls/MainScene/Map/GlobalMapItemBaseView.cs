/*
 * Base classes for views of items placed on the global map. The non-generic class carries the
 * position-updated event and the Holder and Main references. The generic class owns a typed
 * context and keeps binding in step with that context and with the component's enabled state,
 * while subclasses supply binding, positioning and smooth show and hide. GlobalMapItemDataContext
 * routes every context update to an OnContextUpdated hook.
 */
namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    using System;
    using Assets.Core.Model.Gameplay.Map;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
    using UnityEngine;

    public abstract class GlobalMapItemBaseView : GlobalMapItemDataContext
    {
        public event Action PositionUpdated;

        public GameObject Holder;

        public Transform Main;

        protected void CallPositionUpdatedEvent()
        {
            if (PositionUpdated != null)
                PositionUpdated();
        }
    }

    public abstract class GlobalMapItemBaseView<TContext> : GlobalMapItemBaseView
        where TContext : class, IContext
    {
        /// <summary>
        /// Guards Bind and Unbind so each runs once per binding, whether SetContext or enable and
        /// disable triggers it.
        /// </summary>
        protected bool _binded;

        public TContext Context { get; private set; }

        public IGlobalMapItemsController Controller { get; private set; }

        /// <summary>
        /// Setting the same context does nothing. Otherwise the old context is unbound first, both
        /// the typed and the base Context are set, the context update runs, and binding happens
        /// only while the component is enabled; a null context leaves the view unbound.
        /// </summary>
        public void SetContext(TContext context)
        {
            if (Context == context)
                return;

            UnbindInternal();

            Context = context;

            base.Context = context;

            UpdateContext();

            if (enabled)
                BindInternal();
        }

        protected virtual void OnEnable()
        {
            BindInternal();
        }

        protected virtual void OnDisable()
        {
            UnbindInternal();
        }

        protected virtual void UpdatePosition(MapPosStruct pos)
        {
            UpdatePosition(pos, CellSize);
            CallPositionUpdatedEvent();
        }

        /// <summary>
        /// Repositions without raising PositionUpdated, unlike UpdatePosition(pos), and is ignored
        /// while there is no context.
        /// </summary>
        public void ForceUpdatePosition(MapPosStruct pos)
        {
            if (Context == null)
                return;
            UpdatePosition(pos, CellSize);
        }

        public virtual void Initialize(IGlobalMapItemsController controller)
        {
            Controller = controller;
            OnIntializing();
        }

         protected void UnbindInternal()
        {
            if (!_binded || Context == null)
                return;

            Unbind();

            _binded = false;
        }

        protected void BindInternal()
        {
            if (_binded || Context == null)
                return;

            Bind();

            _binded = true;
        }

        protected abstract void Bind();

        protected abstract void Unbind();
        
        protected abstract void ImageClickHandlerOnClickEvent();

        protected abstract void UpdatePosition(MapPosStruct pos, int cellSize);

        public abstract void EnableSmooth();

        public abstract void DisableSmooth();

        protected abstract void UpdatePositionBySizeOnChange();

        protected abstract int CellSize { get; }
    }

    public class GlobalMapItemDataContext : VariableDataContext
    {
        /// <summary>
        /// Sealed so subclasses react through OnContextUpdated, which runs after the base update.
        /// </summary>
        protected sealed override void UpdateContext()
        {
            base.UpdateContext();

            OnContextUpdated();
        }

        protected virtual void OnContextUpdated()
        {
        }

        protected virtual void OnIntializing()
        {

        }
    }
}
