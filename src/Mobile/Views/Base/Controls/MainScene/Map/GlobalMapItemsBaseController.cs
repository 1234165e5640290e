/*
 * Keeps a pool of Unity views in step with an observable set of map item contexts. Bind subscribes
 * to the set and rebuilds all views. On each change, added contexts take over the views of removed
 * ones where possible, then come from a cache of earlier views or from new copies of Template, and
 * leftover views go back to the cache. Queued views are shown a few per frame by a coroutine.
 * Changes that arrive while the object is disabled or inactive only set ItemsDirty, and the next
 * OnEnable rebuilds.
 */
namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Assets.Core.Model.Gameplay.Map;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common;
    using Assets.Core.Views.Base.Common.Cameras;
    using Assets.Core.Views.Base.Common.Managing;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
    using UnityEngine;

    public abstract class
        GlobalMapItemsBaseController<TView, TContext> : MonoBehaviour, IGlobalMapItemsController
        where TView : GlobalMapItemBaseView<TContext>
        where TContext : GlobalMapItemContext
    {
        /// <summary>
        /// _views holds views in use; _cache holds deactivated views for reuse, taken from its end.
        /// </summary>
        private readonly List<TView> _views = new List<TView>();

        private readonly List<TView> _cache = new List<TView>();

        public GameObject Template;

        public bool UseParentLayer = true;

        public int ActivateItemsPerFrame = 3;

        public bool UseTemplateTransform = true;

        public event Action<TView> ActivatedView;

        protected bool ItemsDirty;

        public readonly BoolProperty ActivationRunning = new BoolProperty();

        private readonly PostponedActivator<TView> _activator;

        private readonly PostponedActivator<TContext> _creator;

        private ObservableSetBase<TContext> _collection;

        public BoolProperty IsActivationRunning { get { return ActivationRunning; } }

        public abstract ICameraZoom CurrentCameraZoom { get; }

        public abstract IDraggableCamera DraggableCamera { get; }

        public abstract float ItemShowDuration { get; }

        protected GlobalMapItemsBaseController()
        {
            // Queued views are shown through EnableSmooth; queued contexts each get a view from
            // CreateView.
            _activator = new PostponedActivator<TView>(ActivateViewSmooth);
            _creator = new PostponedActivator<TContext>(CreateView);
        }

        protected virtual void OnViewUpdated(TView created, TContext cx) { }

        /// <summary>
        /// Binding again without Unbind leaves the previous set's Changed handler subscribed.
        /// ForceUpdateItems gives every context already in the set a view.
        /// </summary>
        public virtual void Bind(ObservableSetBase<TContext> collection)
        {
            _collection = collection;
            _collection.Changed += OnItemsChangedAction;

            ForceUpdateItems();
        }

        /// <summary>
        /// Clearing the flag lets the next enable start a new activation coroutine instead of
        /// returning early.
        /// </summary>
        protected void OnDisable()
        {
            ActivationRunning.Set(false);
        }

        /// <summary>
        /// Dirty means changes were skipped while inactive, so everything is rebuilt; otherwise
        /// every view is hidden smoothly and queued to reappear a few per frame.
        /// </summary>
        protected void OnEnable()
        {
            if (ItemsDirty)
                ForceUpdateItems();
            else
            {
                ReactivateShowing();
                ActivateObjectsSmoothly();
            }
            ItemsDirty = false;
        }

        public virtual void Unbind()
        {
            if (_collection == null)
                return;

            _collection.Changed -= OnItemsChangedAction;
            _collection = null;
        }

        /// <summary>
        /// ForceUpdatePosition moves views without raising their PositionUpdated event.
        /// </summary>
        public virtual void ForceUpdate()
        {
            // force update positions
            for (var i = 0; i < _views.Count; i++)
            {
                var view = _views[i];

                if (view.Context == null)
                    continue;

                view.ForceUpdatePosition(view.Context.Position.Value);
            }
        }

        public TView FindView(Predicate<TContext> predicate)
        {
            return _views.Find(v => predicate(v.Context));
        }

        protected void OnDestroy()
        {
            Unbind();

            _views.Clear();
            _cache.Clear();
        }

        protected void ForceUpdateItems()
        {
            if (_collection == null)
                return;

            // Every view returns to the cache with a null context before the whole set is replayed
            // as added, so cached views are reused first.
            Clear(true);

            OnItemsChanged(_collection.Contexts, null, true);
        }

        public abstract void MoveScrollViewToPos(MapPosStruct pos, Vector3 offset, Action callback);

        protected void ActivateObjectsSmoothly()
        {
            // Only one coroutine runs at a time; items queued while it runs are handled only if it
            // has not yet passed that queue.
            if ((bool)ActivationRunning)
                return;

            if (_activator.Empty && _creator.Empty)
            {
                ActivationRunning.Set(false);
                return;
            }

            ActivationRunning.Set(true);

            StartCoroutine(ActivateAndCreateCouroutine());
        }

        protected void ReactivateShowing()
        {
            _activator.Clear();
            foreach (var item in _views)
            {
                DeactivateViewSmooth(item);
                _activator.PostponeTargetActivation(item);
            }
        }

        private void OnItemsChangedAction(IEnumerable<TContext> added, IEnumerable<TContext> removed)
        {
            OnItemsChanged(added, removed);
        }

        private void OnItemsChanged(IEnumerable<TContext> added, IEnumerable<TContext> removed, bool smooth = true)
        {

            // Added items are dropped here as well, since the rebuild on the next enable replays
            // the whole set.
            if (!enabled || !gameObject || !gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                // ignoring remove items
                // clear them on enable
                ItemsDirty = true;
                return;
            }

            var removedIter = removed == null ? null : removed.GetEnumerator();

            if (added != null)
            {
                foreach (var cx in added)
                {
                    TView view = null;

                    // Each added context consumes the next removed one and retargets that view in
                    // place, without queuing it again. With 3 added and 5 removed, 3 views are
                    // retargeted and the last 2 removed contexts lose their views below.
                    if (removedIter != null && removedIter.MoveNext())
                    {
                        var removedCx = removedIter.Current;
                        var existsIdx = _views.FindIndex(v => removedCx == v.Context);
                        if (existsIdx >= 0)
                        {
                            view = _views[existsIdx];
                            view.SetContext(cx);
                            OnViewUpdated(view, cx);
                        }
                        else
                        {
                            // After this warning the added context falls through to the cache or a
                            // new view.
                            Debug.LogWarning("Cannot remove cx, id = " + removedCx);
                        }
                    }

                    if (view == null)
                    {
                        if (_cache.Count > 0)
                        {
                            var idx = _cache.Count - 1;
                            view = _cache[idx];
                            _cache.RemoveAt(idx);
                            _views.Add(view);
                            view.SetContext(cx);
                            OnViewUpdated(view, cx);

                            if (smooth)
                            {
                                _activator.PostponeTargetActivation(view);
                            }
                            else
                            {
                                ActivateView(view);
                            }
                        }
                        else
                        {
                            // New views are created at once, not queued.
                            CreateView(cx);
                        }
                    }
                }
            }

            if (removedIter != null)
            {
                while (removedIter.MoveNext())
                    RemoveView(removedIter.Current);
            }

            if (smooth)
                ActivateObjectsSmoothly();
        }

        /// <summary>
        /// Each queue gets ActivateItemsPerFrame per frame until TryActivateObjects returns true;
        /// pending creations finish before queued views are shown.
        /// </summary>
        private IEnumerator ActivateAndCreateCouroutine()
        {
            if (!_creator.Empty)
            {
                while (!_creator.TryActivateObjects(ActivateItemsPerFrame))
                    yield return null;
            }

            if (!_activator.Empty)
            {
                while (!_activator.TryActivateObjects(ActivateItemsPerFrame))
                    yield return null;
            }

            ActivationRunning.Set(false);
        }

        private void CreateView(TContext cx)
        {
            var gameObject = this.gameObject.AddChild(Template, true, UseParentLayer);
            // The TView component is read from the new object itself, so the template needs it on
            // its root.
            var view = gameObject.GetComponent<TView>();

            // Initialize runs before SetContext, so OnIntializing sees the controller but no
            // context yet.
            InitializeView(view);

            if (UseTemplateTransform)
            {
                gameObject.transform.localRotation = Template.transform.localRotation;
                gameObject.transform.localScale = Template.transform.localScale;
            }

            _views.Add(view);

            view.SetContext(cx);

            OnViewUpdated(view, cx);
        }

        protected virtual void InitializeView(TView view)
        {
            view.Initialize(this);
        }

        private void RemoveView(TContext cx)
        {
            // Matched with Context.Equals; a context that has no view is ignored.
            var idx = _views.FindIndex(v => v.Context.Equals(cx));

            if (idx < 0)
                return;

            var view = _views[idx];

            _views.RemoveAt(idx);

            DeactivateViewSmooth(view);

            _cache.Add(view);
        }

        private void ActivateViewSmooth(TView view)
        {
            view.EnableSmooth();
            if (ActivatedView != null)
                ActivatedView(view);
        }

        private void ActivateView(TView view)
        {
            view.gameObject.SetActive(true);
            if (ActivatedView != null)
                ActivatedView(view);
        }

        private void DeactivateViewSmooth(TView view)
        {
            // Dropping the view from the activation queue first keeps a pending smooth activation
            // from showing it again.
            _activator.RemoveTarget(view);
            view.DisableSmooth();
        }

        private void DeactivateView(TView view)
        {
            _activator.RemoveTarget(view);
            view.gameObject.SetActive(false);
        }

        private void Clear(bool smooth = true)
        {
            foreach (var view in _views)
            {
                // A null context unbinds the view before it is cached.
                view.SetContext(null);

                if (smooth)
                    DeactivateViewSmooth(view);
                else
                    DeactivateView(view);

                _cache.Add(view);
            }

            _activator.Clear();
            _creator.Clear();

            _views.Clear();
        }
        
        [ContextMenu("Clear Cache")]
        public void ClearCache()
        {
            foreach (var view in _cache)
            {
                Destroy(view);
            }
            _cache.Clear();
        }
    }
}
