/*
 * Connects a bound collection to a VirtualLayoutOnCameraController by handing the collection
 * itself to the controller's CollectionContexts whenever the items change. An optional
 * scroll-index property sets ItemIndexSelected. An optional reset property zeroes the LastIndex
 * property and calls Reset on the controller. The controller's OnLastIndexReached event writes the
 * item count into LastIndex once the final item is reached. Three context-menu commands move the
 * controller from the inspector: to a random item, up or down.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Virtual Layout On Camera Binding")]
    public class VirtualLayoutOnCameraBinding : Binding
    {
        public BindingPath ScrollPositionIndexPath;
        public BindingPath ResetPath;
        public BindingPath LastIndex;

        private IContextCollection _collection;
        private VirtualLayoutOnCameraController _controller;
        private Property<int> _selectedIndexProperty;
        private Property<int> _lastIndexProperty;
        private Property _resetProperty;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterNotEmptyPath(ScrollPositionIndexPath);
            RegisterNotEmptyPath(ResetPath);
            RegisterNotEmptyPath(LastIndex);
        }

        protected override void OnAwake()
        {
            _controller = gameObject.GetComponent<VirtualLayoutOnCameraController>();
            // The controller is required; a missing one throws with the object's name in the
            // message.
            if (_controller == null)
            {
                throw new NullReferenceException(
                    String.Format("{0}.VirtualLayoutOnCameraBinding. VirtualLayoutOnCameraController missing.", name));
            }

            _controller.CollectionContexts = _collection;
        }

        protected override void Bind()
        {
            _collection = FindCollection(Path);
            if (_collection == null)
                return;

            // Item changes send the collection to the controller again through OnChange.
            _collection.OnItemsChanged += OnChange;

            if (!ResetPath.Empty)
            {
                // The reset property is untyped, so any change of its value triggers OnReset.
                _resetProperty = FindProperty(ResetPath);
            }

            if (_resetProperty != null)
            {
                _resetProperty.OnChange += OnReset;
            }

            if (!ScrollPositionIndexPath.Empty)
            {
                _selectedIndexProperty = this.FindProperty<int>(ScrollPositionIndexPath);
            }

            if (_selectedIndexProperty != null)
            {
                _selectedIndexProperty.OnChange += OnSelectedIndexChanged;

                // An index above 0 is pushed to the controller right after binding; 0 and negative
                // values are not sent at bind time.
                if (_selectedIndexProperty.Value > 0)
                {
                    OnSelectedIndexChanged();
                }
            }

            if (!LastIndex.Empty)
            {
                _lastIndexProperty = this.FindProperty<int>(LastIndex);
            }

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

            if (_selectedIndexProperty != null)
            {
                _selectedIndexProperty.OnChange -= OnSelectedIndexChanged;
                _selectedIndexProperty = null;
            }

            // The LastIndex property is cleared only together with detaching from the controller,
            // so both must be non-null.
            if (_controller != null && _lastIndexProperty != null)
            {
                _controller.OnLastIndexReached -= SetReachedIndex;
                _lastIndexProperty = null;
            }
        }

        protected override void OnChange()
        {
            _controller.CollectionContexts = _collection;

            base.OnChange();
        }

        private void OnSelectedIndexChanged()
        {
            // Each scroll-index change passes the new index to the controller.
            _controller.ItemIndexSelected = _selectedIndexProperty;
        }

        /// <summary>
        /// Lets other code select an index; ignored until a controller exists and a collection is
        /// bound.
        /// </summary>
        public void SelectedIndex(int index)
        {
            if (_controller != null && _collection != null)
            {
                _controller.ItemIndexSelected = index;
            }
        }

        private void OnReset()
        {
            // LastIndex is zeroed before the controller resets.
            if (_lastIndexProperty != null)
            {
                _lastIndexProperty.Set(0);
            }

            _controller.Reset();
        }

        /// <summary>
        /// Subscribed only while a LastIndex property is bound. Example: with 12 items, index 11
        /// stores 12 and any other index is ignored.
        /// </summary>
        private void SetReachedIndex(int index)
        {
            if (index != _collection.Count - 1)
            {
                return;
            }

            _lastIndexProperty.Set(_collection.Count);
        }

        [ContextMenu("<-----MOVE TO ITEM----->")]
        public void MoveToItem()
        {
            var rnd = new System.Random();
            // Next(Count) picks an index from 0 to Count - 1; an empty collection gives 0.
            var selectedIndex = rnd.Next(_collection.Count);
            Debug.LogWarning("SELECTED INDEX => " + selectedIndex);
            _controller.ItemIndexSelected = selectedIndex;
        }

        [ContextMenu("<-----MOVE UP----->")]
        public void MoveUp()
        {
            _controller.MoveUp();
        }

        [ContextMenu("<-----MOVE DOWN----->")]
        public void MoveDown()
        {
            _controller.MoveDown();
        }
    }
}
