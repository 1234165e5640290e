/*
 * Connects a context collection to the UUIVirtualLayoutController on the same GameObject and keeps
 * the two in step. Bind looks up the collection and up to three optional properties. A change to
 * the collection's items hands the collection to the controller. A change to the reset property
 * zeroes the last-index property and resets the list. A change to the scroll property is forwarded
 * to the controller's ScrollToIndex. When the controller reports that the final item was reached,
 * the item count is written back to the last-index property. Unbind removes every subscription
 * that Bind made, and the context-menu methods drive the controller by hand from the editor.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Common.Layouts;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    [UsedImplicitly]
    public class UUIVirtualLayoutBinding: Binding
    {
        public BindingPath ResetPath;
        public BindingPath ScrollToIndexPath;
        /// <summary>
        /// Path of an int property that gets the collection count when the controller reports the
        /// last item as reached. OnReset sets it back to 0.
        /// </summary>
        public BindingPath LastIndex;

        private IContextCollection _collection;
        private UUIVirtualLayoutController _controller;
        private Property<int> _scrollToIndexProperty;
        private Property<int> _lastIndexProperty;
        private Property _resetProperty;

        #region Binding

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterNotEmptyPath(ResetPath);
            RegisterNotEmptyPath(ScrollToIndexPath);
            RegisterNotEmptyPath(LastIndex);
        }

        protected override void OnAwake()
        {
            _controller = gameObject.GetComponent<UUIVirtualLayoutController>();
            // The controller is required: SetTargetIndex, OnChange, OnReset and the context-menu
            // methods all call it without a null check, so a missing component fails here at
            // awake.
            if (_controller == null)
            {
                throw new NullReferenceException(string.Format("{0}.UUIVirtualLayoutBinding. UUIVirtualLayoutController missing.", name));
            }
            // If a collection is already known at awake it is pushed at once. Otherwise the
            // controller first gets it from OnChange.
            if (_collection != null)
            {
                _controller.CollectionContexts = _collection;
            }
        }

        protected override void Bind()
        {
            _collection = FindCollection(Path);
            if (_collection == null) return;
            // Without a collection nothing else is bound, so the reset, scroll and last-index
            // properties stay unsubscribed as well.
            _collection.OnItemsChanged += OnChange;

            if (!ResetPath.Empty)
            {
                _resetProperty = FindProperty(ResetPath);
            }
            if (_resetProperty != null)
            {
                _resetProperty.OnChange += OnReset;
            }

            if (!ScrollToIndexPath.Empty)
            {
                _scrollToIndexProperty = FindProperty<int>(ScrollToIndexPath);
            }
            if (_scrollToIndexProperty != null)
            {
                _scrollToIndexProperty.OnChange += OnScrollToIndexChanged;
                // Only a positive stored index is applied at bind time, so a pending value of 0 or
                // less does not move the list until the property changes.
                if(_scrollToIndexProperty.Value>0)
                {
                    OnScrollToIndexChanged();
                }
            }

            if (!LastIndex.Empty)
            {
                _lastIndexProperty = FindProperty<int>(LastIndex);
            }
            // The last-index property is written from the controller's event rather than read, so
            // the subscription is made on the controller.
            if (_lastIndexProperty != null)
            {
                _controller.OnLastIndexReached += SetReachedIndex;
            }
        }

        protected override void Unbind()
        {
            if (_collection != null)
            {
                _collection.OnItemsChanged -= OnChange;
                _collection = null;
            }
            if (_resetProperty != null)
            {
                _resetProperty.OnChange -= OnReset;
                _resetProperty = null;
            }
            if (_scrollToIndexProperty != null)
            {
                _scrollToIndexProperty.OnChange -= OnScrollToIndexChanged;
                _scrollToIndexProperty = null;
            }
            // The controller subscription is removed only if a last-index property was bound,
            // which mirrors the condition used in Bind.
            if(_controller!=null && _lastIndexProperty!=null)
            {
                _controller.OnLastIndexReached -= SetReachedIndex;
                _lastIndexProperty = null;
            }
        }

        public void SetTargetIndex(int index)
        {
            _controller.ScrollToIndex = index;
        }

        protected override void OnChange()
        {
            // The controller gets the collection before the base notification runs, so anything
            // that reacts to the base change sees an updated list.
            _controller.CollectionContexts = _collection;
            base.OnChange();
        }
        #endregion

        private void OnReset()
        {
            // The stored last index drops to 0 before the list itself is reset.
            if(_lastIndexProperty!=null)
            {
                _lastIndexProperty.Set(0);
            }
            _controller.ResetList();
        }

        private void OnScrollToIndexChanged()
        {
            // The property object is assigned directly, through its conversion to int.
            // SetTargetIndex passes a plain int to the same setter.
            _controller.ScrollToIndex = _scrollToIndexProperty;
        }

        private void SetReachedIndex(int index)
        {
            // Only the final item counts. With 20 items, index 19 writes 20 into the property, and
            // index 18 writes nothing.
            if (index != _collection.Count - 1)
            {
                return;
            }
            _lastIndexProperty.Set(_collection.Count);
        }

        [ContextMenu("Add Item Above")]
        public void AddItemAbove()
        {
            _controller.AddItemAbove();
        }
        [ContextMenu("Add Item Below")]
        public void AddItemBelow()
        {
            _controller.AddItemBelow();
        }
        [ContextMenu("<-----MOVE TO ITEM----->")]
        public void MoveToItem()
        {
            // Picks a random index in the range 0 to Count - 1 and logs it before scrolling there.
            // With Count 0, Next returns 0.
            var rand = new System.Random();
            var index = rand.Next(_collection.Count);
            Debug.LogWarning("SELECTED INDEX => " + index);
            _controller.ScrollToIndex = index;
        }

        [ContextMenu("Camera Move Up")]
        public void CameraMoveUp()
        {
            _controller.CameraMove(true);
        }

        [ContextMenu("Camera Move Down")]
        public void CameraMoveDown()
        {
            _controller.CameraMove(false);
        }
    }
}
