/*
 * Base for views that work on the main scene's shared global map context instead of creating their
 * own. Its Unity lifecycle methods are sealed and hand off to the Bind, Unbind, OnAwake and
 * OnDestroyed hooks.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.Views.Base.Controls.MainScene
{
    public class GlobalMapBaseView : BaseView
    {
        public BaseGlobalMapContext Context { get; private set; }

        /// <summary>
        /// Reports that this view does not hold its own context.
        /// </summary>
        public sealed override bool HoldsContext
        {
            get { return false; }
        }

        protected sealed override void Awake()
        {
            // Both the typed property and the base Context are set before base.Awake runs, so the
            // base sees the shared context.
            var mapContext = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap;
            Context = mapContext;
            base.Context = mapContext;
            base.Awake();
            OnAwake();
        }

        protected sealed override void OnEnabled()
        {
            Bind();
        }

        protected sealed override void OnDisabled()
        {
            Unbind();
        }

        /// <summary>
        /// Unbinds again on destroy before the OnDestroyed hook runs.
        /// </summary>
        protected sealed override void OnDestroy()
        {
            Unbind();
            OnDestroyed();
        }

        protected virtual void Bind()
        {
            
        }

        protected virtual void Unbind()
        {
            
        }

        protected virtual void OnAwake()
        {
            
        }

        protected virtual void OnDestroyed()
        {
            
        }
    }
}
