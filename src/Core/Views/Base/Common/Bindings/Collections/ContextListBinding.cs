/*
 * Keeps one child view for each item of a bound ContextList and gives each view its item's
 * context. Bind checks the collection type and subscribes to add, remove and update notifications:
 * added items get views appended at the end, removals trim views from the end, and updates
 * reassign contexts to views that no longer match. Dropped or unbound views are deactivated and
 * cached for reuse before any new copy of Template is made. The Updated event fires after each
 * change, and ItemPostInit fires for newly created objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.Base.Common.Bindings.Collections
{
    public class ContextListBinding : Binding, IItemPostInitProvider
    {
        public GameObject Template;
        /// <summary>
        /// When set, views are named by their index and ordered among their siblings according to
        /// the two flags below.
        /// </summary>
        public bool SetItemsNames = true;
        public bool SetOrderByNames = true;
        public bool InvertOrderByNames;

        private readonly List<VariableDataContext> _views = new List<VariableDataContext>();
        /// <summary>
        /// Deactivated views waiting for reuse; the last one added is reused first.
        /// </summary>
        private readonly List<VariableDataContext> _cache = new List<VariableDataContext>();
        private ContextList _list;

        /// <summary>
        /// The parent of new views: the binding's own object unless a subclass points it elsewhere.
        /// </summary>
        protected GameObject Container;

        public int Count
        {
            get { return _views.Count; }
        }

        protected List<VariableDataContext> Views
        {
            get { return _views; }
        }

        protected ContextList List
        {
            get { return _list; }
        }

        public event OnInitGameObjectDelegate ItemPostInit;
        public event Action Updated; // ui fixing

        /// <summary>
        /// Forwards handlers to the bound list; while nothing is bound, add and remove do nothing,
        /// so a handler added at that time is not kept.
        /// </summary>
        public event ContextList.ChangedDelegate ListUpdated
        {
            add
            {
                if (null != _list) _list.Updated += value;
            }

            remove
            {
                if (null != _list) _list.Updated -= value;
            }
        }

        public IEnumerable<GameObject> GetExistingObjects()
        {
            foreach (var desc in _views)
            {
                if (desc == null) continue;
                yield return desc.gameObject;
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            Container = gameObject;
        }

        protected override void Bind()
        {
            // A missing collection leaves the binding idle, and a collection of another type
            // throws.
            var collection = FindCollection(Path);
            if (collection == null) return;

            if (!(collection is ContextList))
                throw new InvalidOperationException(string.Format("Wrong collection type = {0}, expected = {1}",
                    collection.GetType(), typeof(ContextList)));

            _list = collection as ContextList;
            _list.Added += ListOnAdded;
            _list.Removed += ListOnRemoved;
            _list.Updated += ListOnUpdated;
        }

        protected override void Unbind()
        {
            if (_list == null) return;

            _list.Added -= ListOnAdded;
            _list.Removed -= ListOnRemoved;
            _list.Updated -= ListOnUpdated;

            // The Where filter uses Unity's object truth test to skip destroyed views; each
            // remaining view loses its context and goes to the cache.
            foreach (var view in _views.Where(view => view))
            {
                view.SetContext(null);

                if (!view.gameObject) continue;

                view.gameObject.SetActive(false);
                _cache.Add(view);
            }

            _views.Clear();
        }

        /// <summary>
        /// Requests a view for every item now in the list, appending each after any views that
        /// already exist.
        /// </summary>
        protected override void OnChange()
        {
            if (_list != null)
                ListOnAdded(new SmartIEnumerable<IContext>(_list));
        }

        protected virtual void ListOnAdded(SmartIEnumerable<IContext> added)
        {
            foreach (var cx in added)
            {
                FectchEnabledView(cx);
            }
            RaiseUpdated();
        }

        protected virtual void ListOnRemoved(SmartIEnumerable<IContext> removed)
        {
            // The removed contexts are not consulted; views are dropped from the end until there
            // are no more views than items.
            while (_views.Count > _list.Count)
            {
                RemoveLastView();
            }
            RaiseUpdated();
        }

        private void ListOnUpdated(SmartIEnumerable<IContext> updated)
        {
            UpdateItems(updated);
            RaiseUpdated();
        }

        /// <summary>
        /// Reuses the most recently cached view if there is one; otherwise it creates a copy of
        /// Template under Container and adds ItemDataContext if the copy has none. ItemPostInit is
        /// raised only for new copies, not reused views, and a missing Template with an empty cache
        /// throws.
        /// </summary>
        protected void FectchEnabledView(IContext cx)
        {
            if (_cache.Count > 0)
            {
                int index = _cache.Count - 1;
                var item = _cache[index];
                _cache.RemoveAt(index);
                InitInstance(item, cx);
                item.gameObject.SetActive(true);

            }
            else
            {
                if (!Template)
                    throw new InvalidOperationException("Cannot instantiate instance of prefab. Template is null");
                Container.AddChildWithInit(Template, go =>
                {
                    var item = go.GetOrAddComponent<ItemDataContext>();
                    InitInstance(item, cx);
                    ProcessCreatedItem(go);
                });
            }
        }

        private void RemoveLastView()
        {
            int index = _views.Count - 1;
            // Does nothing when there are no views.
            if (index < 0) return;

            var view = _views[index];
            _views.RemoveAt(_views.Count - 1);

            view.gameObject.SetActive(false);
            _cache.Add(view);
        }

        private void UpdateItems(SmartIEnumerable<IContext> updated)
        {
            // Views whose context no longer matches the list are reassigned in order only if their
            // number equals the updated count; otherwise nothing changes.
            var outdated = GetChangedViews().ToList();
            var newUpdated = updated.ToList();

            if (outdated.Count != newUpdated.Count) return;

            SetChangedViews(outdated, newUpdated);
        }

        /// <summary>
        /// The views whose context no longer matches the list at the same index.
        /// </summary>
        protected virtual IEnumerable<VariableDataContext> GetChangedViews()
        {
            // Views are indexed by list position, so there must be at least as many views as list
            // items.
            for (int i = 0; i < _list.Count; i++)
            {
                if (_views[i].Context != _list[i])
                {
                    yield return _views[i];
                }
            }
        }

        protected virtual void SetChangedViews(List<VariableDataContext> changedViews, List<IContext> updatedContexts)
        {
            for (int i = 0; i < changedViews.Count; i++)
            {
                changedViews[i].SetContext(updatedContexts[i]);
            }
        }

        /// <summary>
        /// Skips destroyed items. Otherwise the view takes the context and is appended; with naming
        /// on, the fourth view is named "3" and moved to sibling index 3 under SetOrderByNames, or
        /// with only InvertOrderByNames moved to first sibling, so newer views sit above older
        /// ones.
        /// </summary>
        private void InitInstance(VariableDataContext item, IContext cx)
        {
            if (!item) return;

            item.SetContext(cx);
            _views.Add(item);

            if (SetItemsNames)
            {
                int index = _views.Count - 1;
                item.gameObject.name = index.ToString(CultureInfo.InvariantCulture);

                if (SetOrderByNames)
                {
                    item.transform.SetSiblingIndex(index);
                }
                else if (InvertOrderByNames)
                {
                    item.transform.SetAsFirstSibling();
                }
            }
        }

        protected void ProcessCreatedItem(GameObject obj)
        {
            if (null != ItemPostInit) ItemPostInit(obj);
        }

        protected virtual void RaiseUpdated()
        {
            if (null != Updated) Updated();
        }

        /// <summary>
        /// Returns null for an index outside the views.
        /// </summary>
        public GameObject GetItemByIndex(int index)
        {
            var item = _views.ElementAtOrDefault(index);
            return item != null ? item.gameObject : null;
        }
    }
}
