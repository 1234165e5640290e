/*
 * Drives a VirtualLayoutController from a bound collection: the controller's DataProvider pulls
 * item contexts by index, and each collection change asks it to lay out Count items scrolled to an
 * index. The index comes from the optional scroll-index property or from DefaultScollPosition.
 * When the object is inactive or MustUpdate is false, the index waits in _indexToScrollDelayed
 * until OnEnabled. Optional properties also let the view model set RememberScrollPosition and
 * learn when the last item is reached.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Virtual Layout Binding")]
    public class VirtualLayoutBinding : Binding
    {
        public enum ScrollPositions
        {
            Top=0,
            Center=1,
            Bottom=2
        }

        public BindingPath LastIndex;
        public double Multiplier = 0.5;

        public BindingPath ScrollPositionIndexPath;
        public BindingPath RememberPositionPath;

        public Boolean UpdateOnlyForVisibleElementsBeta;

        public ScrollPositions DefaultScollPosition;
        
        /// <summary>
        /// True unless UpdateOnlyForVisibleElementsBeta is set; then true only while the container
        /// offset's y is at most ContainerHeight times Multiplier. Example: with the default 0.5
        /// and a height of 1000, layouts run while the offset y is 500 or less.
        /// </summary>
        private bool MustUpdate
        {
            get { return !UpdateOnlyForVisibleElementsBeta || _controller.ContainerTotalOffset.y <= _controller.ContainerHeight * Multiplier; }
        }

        VirtualLayoutController _controller;
        Property<int> _selectedIndexProperty;
        Property<int> _lastIndexProperty;
        Property<bool> _rememberPositionProperty;
        /// <summary>
        /// An index whose layout could not run yet; null means nothing is pending.
        /// </summary>
        int? _indexToScrollDelayed;
        IContextCollection _collection;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterNotEmptyPath(LastIndex);
            RegisterNotEmptyPath(ScrollPositionIndexPath);
            RegisterNotEmptyPath(RememberPositionPath);
        }

        protected override void OnAwake()
        {
            _controller = gameObject.GetComponent<VirtualLayoutController>();

            // The lambda reads _collection at call time, so it follows rebinding and returns null
            // while no collection is bound.
            _controller.DataProvider = (i) =>
            {
                return _collection == null ? (IContext) null : _collection[i];
            };
        }

        protected override void OnEnabled()
        {
            if (_indexToScrollDelayed != null)
            {
                if (_controller != null)
                {
                    // Uses the item count at enable time with the index saved when the layout was
                    // deferred.
                    _controller.UpdateLayout(_collection.Count, _indexToScrollDelayed.Value);
                }
                _indexToScrollDelayed = null;
            }
        }

        protected override void Unbind()
        {
            if (_collection != null)
            {
                _collection.OnItemsChanged -= OnChange;
                _collection = null;
            }

            if (_selectedIndexProperty != null)
            {
                _selectedIndexProperty.OnChange -= OnSelectedIndexChanged;
                _selectedIndexProperty = null;
            }

            if (_rememberPositionProperty != null)
            {
                _rememberPositionProperty.OnChange -= OnRememberPositionPropertyChanged;
                _rememberPositionProperty = null;    
            }


            // Removing a handler that was never added is harmless for a C# event, so this runs
            // whether or not a LastIndex property was bound.
            if(_controller != null)
            {
                _controller.OnLastIndexReached -= SetReachedIndex;
            }

            _lastIndexProperty = null;
        }

        protected override void Bind()
        {
            _collection = FindCollection(Path);
            if (_collection == null)
                return;

            _collection.OnItemsChanged += OnChange;
            // Lays out the current items straight away; this runs before the scroll-index property
            // is looked up below, so on a first bind the default position is used.
            OnChange();

            if(!ScrollPositionIndexPath.Empty)
            {
                _selectedIndexProperty = this.FindProperty<int>(ScrollPositionIndexPath);
            }

            if (_selectedIndexProperty != null)
            {
                _selectedIndexProperty.OnChange += OnSelectedIndexChanged;
            }

            if (!RememberPositionPath.Empty)
            {
                _rememberPositionProperty = this.FindProperty<bool>(RememberPositionPath);
            }

            if (_rememberPositionProperty != null)
            {
                _rememberPositionProperty.OnChange += OnRememberPositionPropertyChanged;
            }


            if (!LastIndex.Empty)
            {
                _lastIndexProperty = this.FindProperty<int>(LastIndex);
            }

            if (_lastIndexProperty != null )
            {
                _controller.OnLastIndexReached += SetReachedIndex;
            }
        }


        protected override void OnChange()
        {
            if (_collection == null || _controller == null)
                return;

            int lastIndex = (_selectedIndexProperty==null)?GetDefaultIndex():_selectedIndexProperty.Value;

            // The layout runs now only when the object is active and MustUpdate holds; otherwise
            // the index is kept for OnEnabled.
            if (gameObject.activeSelf && gameObject.activeInHierarchy && MustUpdate)
            {
                _controller.UpdateLayout(_collection.Count, lastIndex);
            }
            else
            {
                _indexToScrollDelayed = lastIndex;
            }

            base.OnChange();
        }

        /// <summary>
        /// Example: with 9 items, Top gives 0, Center 9 / 2 = 4 and Bottom 8; an empty collection
        /// with Bottom gives -1.
        /// </summary>
        private int GetDefaultIndex()
        {
            if (_collection != null)
            {
                switch (DefaultScollPosition)
                {
                    case ScrollPositions.Top:
                        return 0;
                    case ScrollPositions.Center:
                        return _collection.Count / 2;
                    case ScrollPositions.Bottom:
                        return _collection.Count-1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Acts only when the reported index is the last item, then stores Count, one past that
        /// index. Example: with 20 items, index 19 stores 20 and index 18 is ignored.
        /// </summary>
        private void SetReachedIndex(int index)
        {
            if (index != _collection.Count - 1)
            {
                return;
            }
            // LastIndex is written only when its property is bound.
            if (_lastIndexProperty != null)
            {
                _lastIndexProperty.Set(_collection.Count);
            }
        }

        private void OnSelectedIndexChanged()
        {
            // Scroll-index changes lay out again at once, without the activity and MustUpdate
            // checks used in OnChange.
            _controller.UpdateLayout(_collection.Count, (int)_selectedIndexProperty);
        }

        /// <summary>
        /// Lets other code scroll to an index; like OnSelectedIndexChanged, it skips the activity
        /// checks.
        /// </summary>
        public void UpdatePositionExternaly(int index)
        {
            _controller.UpdateLayout(_collection.Count, index);
        }

        private void OnRememberPositionPropertyChanged()
        {
            _controller.RememberScrollPosition = _rememberPositionProperty.Value;
        }
    }
}
