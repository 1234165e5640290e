/*
 * Mirrors a bound collection as child GameObjects copied from Template, one per item, each named
 * by its position in the collection. Bind resolves the collection from Path, subscribes to its
 * insert, remove, clear and range-insert events, and replays the existing items as inserts. Unbind
 * removes those handlers and deactivates every item. A position is stored both in each object's
 * name and in its ItemDataContext.Index, and the handlers parse the names to renumber the items
 * that follow a change. Removed or cleared objects are deactivated into a pool that
 * InstantiateAndInsert draws from before it creates new copies, and InitItem configures every
 * object it hands out.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Activity;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Collections
{
    /// <summary>
    /// Binding CollectionSource
    /// Path - source Context path
    /// Template - template gameobject
    /// For all new creation objects of list ItemDataContext.index will be equal to the number in list
    /// also game objects will be named as index number
    /// </summary>
    [Serializable]
    [AddComponentMenu("Braredex/Binding/CollectionSourceBinding")]
    public class CollectionSourceBinding : Binding
    {
        #region Public Properties

        /// <summary>
        /// Copied for each item. InstantiateAndInsert throws when this is null, while OnAwake only
        /// logs a warning.
        /// </summary>
        public GameObject Template;

        /// <summary>
        /// Chooses which sides of each item's UIWidget SetChildAnchors ties to AnchorTarget.
        /// </summary>
        public ItemsAnchorType AnchorType;

        public enum ItemsAnchorType
        {
            None,
            Horizontal,
            Vertical
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// Raised at the end of InitItem for every item it sets up, whether the object is a new
        /// copy or a reused pooled one.
        /// </summary>
        public event Action<GameObject> OnInitItem;
        /// <summary>
        /// Raised after each single insert, removal and range insert. OnItemsClear does not raise
        /// it.
        /// </summary>
        public event Action OnCollectionChange;

        #endregion

        #region Protected Fields

        /// <summary>
        /// Set by Bind and null while unbound. It also stays null when Path resolves to something
        /// that is not a Collection, and then Unbind skips removing the handlers.
        /// </summary>
        protected Collection Collection;

        #endregion

        #region Private Fields

        /// <summary>
        /// Active item objects in the order they were added, not in item order. An object inserted
        /// in the middle is still appended at the end, so its position lives only in its name.
        /// </summary>
        private readonly List<GameObject> _currentGameObjects = new List<GameObject>();
        /// <summary>
        /// Deactivated objects from removals and clears. InstantiateAndInsert always reuses the
        /// first one before it creates a copy.
        /// </summary>
        private readonly List<GameObject> _inactiveGameObjects = new List<GameObject>();
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// Copied to each item widget's updateAnchors in SetChildAnchors.
        /// </summary>
        public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

        #region Protected methods

        protected virtual Transform AnchorTarget
        {
            get { return transform; }
        }

        protected override void OnAwake()
        {
            if (Template == null)
            {
                Log.WarnFormat("CollectionSourceBinding: Name=[{0}] - Template == null", gameObject.name);
            }
        }

        protected override void Bind()
        {
            // The "as" cast turns a found source of any other type into null, and the binding then
            // does nothing.
            Collection = FindCollection(Path) as Collection;
            if (Collection == null)
            {
                return;
            }

            Collection.OnItemInsert += OnItemInsert;
            Collection.OnItemRemove += OnItemRemove;
            Collection.OnItemsClear += OnItemsClear;
            Collection.OnItemsRangeInsert += OnItemsRangeInsert;

            // Existing items go through the same path as live inserts. Each one lands at the
            // current end, so no existing name is renumbered: when i is 2, the names so far are 0
            // and 1, and none is at or above 2.
            for (var i = 0; i < Collection.Count; i++)
            {
                OnItemInsert(i, Collection.GetBaseItem(i));
            }
        }

        protected override void Unbind()
        {
            if (Collection == null)
            {
                return;
            }

            Collection.OnItemInsert -= OnItemInsert;
            Collection.OnItemRemove -= OnItemRemove;
            Collection.OnItemsClear -= OnItemsClear;
            Collection.OnItemsRangeInsert -= OnItemsRangeInsert;
            // The handlers are detached before the clear, so no event can arrive mid-teardown. The
            // pooled objects stay available if Bind runs again.
            Collection = null;

            OnItemsClear();
        }

        /// <summary>
        /// Raises by one every active object whose numeric name is at or above position, then
        /// places the new item at position. Example: with objects 0, 1 and 2, inserting at 1
        /// renames 1 to 2 and 2 to 3, and the new object becomes 1. Objects with non-numeric names
        /// are skipped.
        /// </summary>
        protected virtual void OnItemInsert(int position, Context item)
        {
            //увеличиваем нумерацию объектов идущих после position на 1, потому что добавляем элемент
            for (var i = 0; i < _currentGameObjects.Count; i++)
            {
                var itemGameObject = _currentGameObjects[i];
                int result;
                if (int.TryParse(itemGameObject.name, out result))
                {
                    if (result >= position)
                    {
                        itemGameObject.name = string.Format("{0}", result + 1);
                        var dataContext = itemGameObject.GetComponent<ItemDataContext>();
                        if (dataContext != null)
                            dataContext.Index = result + 1;
                    }
                }
            }
            InstantiateAndInsert(item, position);

            if (OnCollectionChange != null)
                OnCollectionChange();
        }

        /// <summary>
        /// Pools the first active object named position, then lowers by one every object named
        /// above it. Example: with objects 0, 1, 2 and 3, removing 1 pools object 1 and renames 2
        /// to 1 and 3 to 2. If no name matches, only the renumbering runs.
        /// </summary>
        protected virtual void OnItemRemove(int position)
        {
            //удаляемGameObject из списка
            for (var i = 0; i < _currentGameObjects.Count; i++)
            {
                var go = _currentGameObjects[i];
                int result;
                if (int.TryParse(go.name, out result))
                {
                    if (result != position)
                    {
                        continue;
                    }
                    go.SetActive(false);
                    // Removing from the list inside the forward loop is harmless because break
                    // follows at once.
                    _currentGameObjects.RemoveAt(i);
                    _inactiveGameObjects.Add(go);
                    break;
                }
            }

            //уменьшаем нумерацию объектов идущих после position на 1, потому что удаляем элемент
            for (var i = 0; i < _currentGameObjects.Count; i++)
            {
                var itemGameObject = _currentGameObjects[i];
                if (itemGameObject == null)
                {
                    continue;
                }
                int result;
                if (int.TryParse(itemGameObject.name, out result))
                {
                    if (result > position)
                    {
                        itemGameObject.name = string.Format("{0}", result - 1);
                        var dataContext = itemGameObject.GetComponent<ItemDataContext>();
                        if (dataContext != null)
                            dataContext.Index = result - 1;
                    }
                }
            }

            if (OnCollectionChange != null)
                OnCollectionChange();
        }

        /// <summary>
        /// Existing objects named position or above are each raised by one, then every inserted
        /// context is placed at consecutive positions starting at position: position, position + 1,
        /// and so on.
        /// </summary>
        protected virtual void OnItemsRangeInsert(int position, IEnumerable<IContext> insertedItems)
        {
            foreach (var item in _currentGameObjects)
            {
                int result;
                if (!int.TryParse(item.name, out result)) 
                    continue;

                if (result >= position)
                {
                    item.name = string.Format("{0}", result + 1);
                    var dataContext = item.GetComponent<ItemDataContext>();
                    if (dataContext != null)
                        dataContext.Index = result + 1;
                }
            }

            foreach (var item in insertedItems)
            {
                InstantiateAndInsert(item, position++);
            }

            if (OnCollectionChange != null)
                OnCollectionChange();
        }

        protected virtual void OnItemsClear()
        {
            for (var i = 0; i < _currentGameObjects.Count; i++)
            {
                // Unity's bool test treats destroyed objects as false, so destroyed entries are
                // dropped instead of pooled.
                if (!_currentGameObjects[i])
                {
                    continue;
                }
                _currentGameObjects[i].SetActive(false);
                _inactiveGameObjects.Add(_currentGameObjects[i]);
            }
            _currentGameObjects.Clear();
        }

        /// <summary>
        /// A pooled object is initialised before SetActive(true), so it is fully configured before
        /// it shows. A new copy is initialised inside the AddChildWithInit callback instead. Either
        /// way the object is appended to the end of _currentGameObjects, whatever the index.
        /// </summary>
        protected virtual void InstantiateAndInsert(IContext itemContext, int index)
        {
            if (Template == null)
            {
                throw new NullReferenceException(string.Format("Name=[{0}] - Template == null", gameObject.name));
            }

            if (_inactiveGameObjects.Count > 0)
            {
                var go = _inactiveGameObjects[0];
                _currentGameObjects.Add(go);
                _inactiveGameObjects.RemoveAt(0);
                InitItem(go, itemContext, index);
                go.SetActive(true);
            }
            else
            {
                var instance = gameObject.AddChildWithInit(Template,
                    delegate(GameObject go)
                    {
                        if (go == null)
                        {
                            throw new InvalidOperationException(string.Format("Name=[{0}] - Can't instantiate", gameObject.name));
                        }
                        InitItem(go, itemContext, index);
                    }
                );

                _currentGameObjects.Add(instance);
            }
        }

        private void InitItem(GameObject item, IContext itemContext, int index)
        {
            // The invariant culture keeps the name plain digits, so the handlers' int.TryParse
            // reads it back.
            item.name = index.ToString(CultureInfo.InvariantCulture);

            item.transform.SetParent(gameObject.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.back;

            SetChildAnchors(item);

            // GetOrAdd lets a reused object keep its existing ItemDataContext, which then just
            // receives the new context and index.
            var dataContext = item.GetOrAddComponent<ItemDataContext>();
            dataContext.SetContext(itemContext);
            dataContext.Index = index;

            // Drag components that have no target are pointed at this list object. Targets that
            // are already set are left alone.
            var dragableObjects = item.GetComponentsInChildren<UIDragObject>();
            foreach (var ro in dragableObjects)
            {
                if(ro.target == null)
                    ro.target = gameObject.transform;
            }

            // GetComponentInParent also checks this object itself. The item's visibility follows
            // what it finds and defaults to visible when nothing is found.
            IVisibilityBinding itemParentVisibility = gameObject.GetComponentInParent<IVisibilityBinding>();

            // Each visibility binding inside the item re-resolves its parent, since the item has
            // just been parented under this object.
            foreach (var binding in item.GetComponentsInChildren<IVisibilityBinding>())
            {
                binding.InvalidateParent();
            }

            bool visibility = itemParentVisibility == null || itemParentVisibility.Visible;
            item.SetVisible(visibility);

            if (OnInitItem != null)
                OnInitItem(item);
        }

        /// <summary>
        /// Items without a UIWidget are left untouched. Horizontal ties the left and right anchors
        /// to AnchorTarget and clears top and bottom; Vertical does the opposite; None clears all
        /// four. ResetAnchors then applies the result.
        /// </summary>
        protected virtual void SetChildAnchors(GameObject item)
        {
            if (item == null)
            {
                return;
            }

            var widget = item.GetComponent<UIWidget>();
            if (widget == null)
            {
                return;
            }

            widget.updateAnchors = AnchorUpdate;

            switch (AnchorType)
            {
                case ItemsAnchorType.Horizontal:
                    widget.topAnchor.target = null;
                    widget.bottomAnchor.target = null;
                    widget.leftAnchor.target = AnchorTarget;
                    widget.rightAnchor.target = AnchorTarget;
                    break;
                case ItemsAnchorType.Vertical:
                    widget.topAnchor.target = AnchorTarget;
                    widget.bottomAnchor.target = AnchorTarget;
                    widget.leftAnchor.target = null;
                    widget.rightAnchor.target = null;
                    break;
                case ItemsAnchorType.None:
                    widget.topAnchor.target = null;
                    widget.bottomAnchor.target = null;
                    widget.leftAnchor.target = null;
                    widget.rightAnchor.target = null;
                    break;
            }

            widget.ResetAnchors();
        }

        /// <summary>
        /// Indexes _currentGameObjects in list order, not by item name, and returns null when the
        /// index is out of range.
        /// </summary>
        public GameObject GetItemByIndex(int index)
        {
            return _currentGameObjects.ElementAtOrDefault(index);
        }

        #endregion
    }
}
