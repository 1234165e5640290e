/*
 * Hosts a virtual vertical list on a UIWidget container inside a ScrollView and serves as the
 * layout engine's control provider. UpdateLayout sizes the layout to the panel and calls
 * StartLayout, which pulls widgets through AddControl; these come from a pool of Template
 * instances, each bound to data through DataProvider and tracked by a LaoyutItemCache. ScrollView
 * moves reach ScrollViewOnRelativeMove, which lets the layout add and drop widgets, then moves the
 * container by the returned shift and resizes it to the layout height. Awake must have found the
 * container and scroll view before UpdateLayout does anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines;
using Assets.Mobile.Views.NGUI.Extensions.UI;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual
{
    [AddComponentMenu("Braredex/UI/Layouts/Virtual Layout Controller")]
    public class VirtualLayoutController : MonoBehaviour, IIndexProvider, IControlProvider<UIWidget>
    {
        [HideInInspector]
        public event Action<int> OnLastIndexReached;
        public event Action OnFirstIndexChanged;
        public event Action<Vector3> OnMoved;
        
        public enum ControlsLayoutType
        {
            Vertical
        }

        public enum ControlsLayoutPivot
        {
            Top,
            Bottom
        }

        public enum ControlsHorizontalAnchors
        {
            FitToParent
        }

        /// <summary>
        /// Widgets kept beyond the visible area; a negative value is set to 0 when the layout reads
        /// it.
        /// </summary>
        public int AmountOfExtraItems = 2;
        /// <summary>
        /// With Bottom pivot, lets ProcessPivotPosition pin short content to the top and tall
        /// content to the bottom.
        /// </summary>
        public bool SwitchPivotIfContentNotFit;
        public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

        /// <summary>
        /// When set, StartLayout stretches short content to the panel height and aligns it to the
        /// top.
        /// </summary>
        public bool AlwaysFitContainerToPanel;
        /// <summary>
        /// Keeps an index from the previous layout so the next UpdateLayout starts there instead of
        /// at its scrollToIndex.
        /// </summary>
        public bool RememberScrollPosition;
        /// <summary>
        /// Optional; Awake falls back to the parent's ScrollView.
        /// </summary>
        public ScrollView ScrollView;
        public ControlsLayoutType LayoutType;
        public ControlsFillType LayoutDirection;
        public ControlsLayoutPivot LayoutPivot;
        public ControlsHorizontalAnchors HorizontalAnchors;
        public GameObject Template;
        /// <summary>
        /// Added to each item's size, so gaps count in the layout height.
        /// </summary>
        public Vector2 Gap;
        
        #region View Mapping
        /// <summary>
        /// Per-widget record tying a widget to the layout, controller and data context; while
        /// enabled it turns widget size changes into layout updates.
        /// </summary>
        public class LaoyutItemCache
        {
            private readonly LayoutBase<UIWidget> _layout;
            private readonly UIWidget _widget;
            public VirtualLayoutController Controller;
            public ItemDataContext Context;
            /// <summary>
            /// Size at the last notification, used to compute the delta passed to the layout.
            /// </summary>
            private Vector2 _prevSize;
            private bool _enabled;

            public LaoyutItemCache(UIWidget target, LayoutBase<UIWidget> layout)
            {
                _layout = layout;
                _widget = target;
                _prevSize = target.localSize;
                Enable();
            }


            public Vector3 GetItemSize
            {
                get { return _widget.localSize; }
            }

            /// <summary>
            /// Subscribes only once, however often a pooled widget is reused.
            /// </summary>
            public void Enable()
            {
                if (_enabled)
                {
                    return;
                }
                _enabled = true;
                _widget.OnSizeChanged += OnSizeChanged;
            }

            public void Disable()
            {
                if (!_enabled || _widget == null)
                {
                    return;
                }
                _widget.OnSizeChanged -= OnSizeChanged;
                _enabled = false;
            }

            /// <summary>
            /// With Top pivot, an item growing by 20 makes the container grow by 20 and move down
            /// by 20 so its top edge stays put; with Bottom pivot the container is not moved.
            /// </summary>
            private void OnSizeChanged()
            {
                var currentSize = _widget.localSize;
                var size = _layout.OnItemSizeChanged(_widget, currentSize - _prevSize);
                _prevSize = currentSize;

                if (Controller == null)
                {
                    return;
                }
                Controller.UpdateContainerSize();

                switch (Controller.LayoutType)
                {
                    case ControlsLayoutType.Vertical:
                        size.y = size.y * (Controller.LayoutPivot == ControlsLayoutPivot.Bottom ? 0 : 1);
                        Controller.transform.localPosition += new Vector3(0, -size.y, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a data index to the context bound to the widget at that index; a null result leaves
        /// the widget's previous context in place.
        /// </summary>
        private Func<int, IContext> _dataProvider;
        public Func<int, IContext> DataProvider
        {
             get { return _dataProvider; }
             set
             {
                 _dataProvider = value;
             }
        }



        #endregion


        /// <summary>
        /// Inactive widgets ready for reuse, taken from the end.
        /// </summary>
        private readonly List<UIWidget> _controlsPool = new List<UIWidget>();
        /// <summary>
        /// Every widget created from Template, pooled or in use, with its cache.
        /// </summary>
        private readonly Dictionary<UIWidget, LaoyutItemCache> _widgetSubscribers = new Dictionary<UIWidget, LaoyutItemCache>();
        private ScrollView _scrollView;
        private UIWidget _container;
        /// <summary>
        /// True from UpdateLayout until the first processed scroll move; ProcessPivotPosition acts
        /// only while it is set.
        /// </summary>
        private bool _acceptContainerSizeChanges;
        /// <summary>
        /// Item count from the last UpdateLayout; AddControl refuses indexes outside 0 to count-1.
        /// </summary>
        private int _count;
        private LayoutBase<UIWidget> _layout;
        /// <summary>
        /// Data index to restore, or null when none is remembered.
        /// </summary>
        private int? _lastScrollPosition;

        /// <summary>
        /// Shifting the container's local position offsets widgets the layout added or removed
        /// below the visible ones.
        /// </summary>
        private Vector3 ScrollPosition
        {
            get { return transform.localPosition; }
            set { transform.localPosition = value; }
        }

        public LayoutBase<UIWidget> Layout
        {
            get { return _layout ?? (_layout = InitLayout()); }
        }

        /// <summary>
        /// Sum of the shifts applied by scroll moves since the last UpdateLayout.
        /// </summary>
        public Vector2 ContainerTotalOffset { get; private set; }

        public float ContainerHeight
        {
            get { return _container == null ? 0 : _container.height; }
        }

        public int IndexStart
        {
            get { return Layout.IndexStart; }
        }

        public int IndexCurrent
        {
            get { return Layout.IndexCurrent; }
        }

        public int IndexEnd
        {
            get { return Layout.IndexEnd; }
        }
        
        /// <summary>
        /// Forces the container pivot to bottom-left, matching the layout's coordinates where y 0
        /// is the container's bottom, and aligns the scroll view's content pivot with LayoutPivot.
        /// </summary>
        protected virtual void Awake()
        {
            _container = GetComponent<UIWidget>();
            if (_container == null)
            {
                throw new InvalidOperationException("Cannot find UIWidget");
            }

            _container.pivot = UIWidget.Pivot.BottomLeft;
            _scrollView = ScrollView ?? transform.parent.GetComponent<ScrollView>();
            if (_scrollView == null)
            {
                throw new InvalidOperationException("Cannot find ScrollView Component");
            }

            switch (LayoutPivot)
            {
                case ControlsLayoutPivot.Top:
                    _scrollView.contentPivot = UIWidget.Pivot.TopLeft;
                    break;
                case ControlsLayoutPivot.Bottom:
                    _scrollView.contentPivot = UIWidget.Pivot.BottomLeft;
                    break;
                default:
                    return;
            }

            _container.OnSizeChanged += ProcessPivotPosition;
            _scrollView.OnRelativeMove += ScrollViewOnRelativeMove;
        }

        protected virtual void OnDestroy()
        {
            if (_scrollView != null)
            {
                _scrollView.OnRelativeMove -= ScrollViewOnRelativeMove;
            }

            if (_container != null)
            {
                _container.OnSizeChanged -= ProcessPivotPosition;
            }
            PurgePool(false);
            
            _lastScrollPosition = null;
        }

        /// <summary>
        /// Stores the index so a later UpdateLayout can restore it.
        /// </summary>
        protected void OnDisable()
        {
            RememberPosition();
        }

        /// <summary>
        /// Rebuilds around scrollToIndex, or around the remembered index when there is one; with
        /// count 0 it just empties the layout and shrinks the container.
        /// </summary>
        public void UpdateLayout(int count, int scrollToIndex)
        {
            if (_scrollView == null)
            {
                return;
            }
           
            RememberPosition();
            ContainerTotalOffset = Vector2.zero;
            _count = count;

            if (count == 0)
            {
                Layout.Clear();
                UpdateContainerSize();
            }
            else
            {
                if (!RememberScrollPosition)
                {
                    _lastScrollPosition = null;
                }

                _acceptContainerSizeChanges = true;
                // The panel is updated before its view size is read, because that size is the
                // height the layout must fill.
                _scrollView.panel.Update();
                Layout.DesiredSize = _scrollView.panel.GetViewSize();
                Layout.FillType = LayoutDirection;

                if (_lastScrollPosition.HasValue)
                {
                    scrollToIndex = _lastScrollPosition.Value;
                }

                Layout.StartLayout(scrollToIndex);
                UpdateContainerSize();

                // With remembered positions the scroll view is reset unless the remembered index
                // is the last item.
                if (RememberScrollPosition)
                {
                    if ((_lastScrollPosition != _count - 1) || !_lastScrollPosition.HasValue)
                    {
                        _scrollView.ResetPosition();
                    }
                }
                else
                {
                    _scrollView.ResetPosition();
                }
            }
            
        }

        /// <summary>
        /// Runs when the container size changes. Height 0 is ignored, and a height equal to the
        /// panel's counts as fitting and goes to the top.
        /// </summary>
        protected virtual void ProcessPivotPosition()
        {
            if (LayoutPivot != ControlsLayoutPivot.Bottom || !SwitchPivotIfContentNotFit || !_acceptContainerSizeChanges)
            {
                return;
            }

            if (_scrollView.panel == null)
            {
                return;
            }

            if (_container.height != 0)
            {
                if (_container.height <= _scrollView.panel.height)
                {
                    _scrollView.contentPivot = UIWidget.Pivot.TopLeft;
                    _scrollView.ResetPosition();
                }
                else
                {
                    _scrollView.contentPivot = UIWidget.Pivot.BottomLeft;
                    _scrollView.ResetPosition();
                }
            }
        }

        /// <summary>
        /// Like IndexStart but returns 0 without creating the layout.
        /// </summary>
        public int GetFirstIndex()
        {
            return _layout != null ? _layout.IndexStart : 0;
        }

        /// <summary>
        /// Linear search over all cached widgets; returns null when none has that index.
        /// </summary>
        public UIWidget LayoutItemByDataIndex(int dataIndex)
        {
           var pair = _widgetSubscribers.FirstOrDefault(k => k.Value.Context.Index == dataIndex);
            return pair.Key;
        }

        /// <summary>
        /// Does nothing for a null widget, no DataProvider or a null context; a widget missing from
        /// _widgetSubscribers makes the lookup throw KeyNotFoundException.
        /// </summary>
        private void SetItemContext(UIWidget instance, int index)
        {
            if (instance == null || DataProvider == null)
            {
                return;
            }

            var context = DataProvider(index);
            if (context == null)
            {
                return;
            }

            var itemCache = _widgetSubscribers[instance];

            itemCache.Context.SetContext(context, true);
            itemCache.Context.Index = index;
        }

        #region Layout Provider implementation
        public bool FitContainerToPanel
        {
            get { return AlwaysFitContainerToPanel; }
        }

        /// <summary>
        /// Returns null outside 0 to _count-1, which is how the layout's fill and scroll loops find
        /// the ends of the data.
        /// </summary>
        UIWidget IControlProvider<UIWidget>.AddControl(int index)
        {
            if (index < 0 || index >= _count)
            {
                return null;
            }

            var newItem = GetFreeGameObject();
            newItem.transform.localScale = Vector3.one;
            newItem.gameObject.name = index.ToString(CultureInfo.InvariantCulture);
            SetItemContext(newItem, index);
            return newItem;
        }

        void IControlProvider<UIWidget>.RemoveControl(UIWidget control)
        {
            FreeGameObject(control);
        }

        bool IControlProvider<UIWidget>.IsControlVisible(UIWidget control)
        {
            return _scrollView.panel.IsVisible(control);
        }

        /// <summary>
        /// A 200x40 item with Gap (0, 8) reports 200x48.
        /// </summary>
        Vector2 IControlProvider<UIWidget>.GetControlSize(UIWidget item)
        {
            var size = item.localSize;
            return new Vector2(size.x + Gap.x, item.localSize.y + Gap.y);
        }

        /// <summary>
        /// Converts the pivot-based localPosition to the bottom-left corner the layout works with:
        /// height 40, pivot 0.5 and y 100 give 80. SetControlPosition reverses this.
        /// </summary>
        Vector3 IControlProvider<UIWidget>.GetControlPosition(UIWidget item)
        {
            var pivot = item.pivotOffset;
            var pos = item.transform.localPosition;
            return new Vector3(pos.x - item.localSize.x * pivot.x, pos.y - item.localSize.y * pivot.y, pos.z);
        }

        /// <summary>
        /// A relative move needs no pivot correction, so the offset is added to the raw
        /// localPosition.
        /// </summary>
        public void SetControlPositionOffset(UIWidget control, Vector3 offset)
        {
            var pos = control.transform.localPosition + offset;
            control.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);
    }

        void IControlProvider<UIWidget>.SetControlPosition(UIWidget item, Vector3 pos)
        {
            var pivot = item.pivotOffset;
            var deltaPos = new Vector3(pos.x  + item.localSize.x * pivot.x, pos.y + item.localSize.y * pivot.y, pos.z);
            item.transform.localPosition = deltaPos;
        }

        Vector2 IControlProvider<UIWidget>.GetControlPivotOffset(UIWidget item)
        {
            return item.pivotOffset;
        }

        /// <summary>
        /// Clamps the inspector value in place so the layout never sees a negative count.
        /// </summary>
        int IControlProvider<UIWidget>.GetAmountOfExtraItems()
        {
            if (AmountOfExtraItems < 0)
            {
                AmountOfExtraItems = 0;
            }
            return AmountOfExtraItems;
        }
        #endregion

        /// <summary>
        /// Ignored while disabled or inactive and for zero offsets; any processed move stops
        /// ProcessPivotPosition from switching pivots.
        /// </summary>
        private void ScrollViewOnRelativeMove(Vector3 offset)
        {
            if (!enabled || gameObject == null || !gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (offset == Vector3.zero)
            {
                return;
            }

            _acceptContainerSizeChanges = false;

            if (OnMoved != null)
                OnMoved(offset);

            // While dragging against the end of the data in the move direction (IndexEnd at the
            // last item for non-negative y, IndexStart at 0 for negative y), raises
            // OnLastIndexReached with IndexEnd and leaves the layout unchanged.
            if ((_scrollView.IsConstraintDrag ||
                 _scrollView.OnMomentumAfterConstraintDrag) && GetIsLastIndex(offset))
            {
                if (OnLastIndexReached != null)
                    OnLastIndexReached(_layout.IndexEnd);
                return;
            }

            // Raised on every move that reaches the layout.
            if (OnFirstIndexChanged != null)
                OnFirstIndexChanged();

            // Applying the layout's shift to the container keeps the visible widgets steady when
            // widgets are added or removed below them.
            var sizeOffset = Layout.OnContentMoved(offset);
            ContainerTotalOffset += sizeOffset;
            ScrollPosition += new Vector3(sizeOffset.x, sizeOffset.y, 0);
            UpdateContainerSize();
        }

        /// <summary>
        /// Refreshes the target size and sets the container height to the layout height, truncated
        /// to whole units.
        /// </summary>
        private void UpdateContainerSize()
        {
            switch (LayoutType)
            {
                case ControlsLayoutType.Vertical:
                    Layout.DesiredSize = _scrollView.panel.GetViewSize();
                    _container.SetDimensions((int)_container.localSize.x, (int)Layout.Height);
                    break;
            }
        }

        /// <summary>
        /// Reuses the most recently pooled widget, or instantiates Template as a child and
        /// registers its cache; a Template with no UIWidget yields null.
        /// </summary>
        private UIWidget GetFreeGameObject()
        {
            UIWidget item = null;

            if (_controlsPool.Count == 0)
            {
               
                gameObject.AddChildWithInit(Template, go =>
                {
                    item = go.GetComponent<UIWidget>();
                    var context = go.GetComponent<ItemDataContext>() ?? go.AddComponent<ItemDataContext>();
                    if (item != null)
                    {
                        SetControlAnchors(item);
                        var itemCache = new LaoyutItemCache(item, Layout);
                        itemCache.Context = context;
                        itemCache.Controller = this;
                        _widgetSubscribers[item] = itemCache;
                    }
                }, true);
            }
            else
            {
                var lastIndex = _controlsPool.Count - 1;
                item = _controlsPool[lastIndex];
                _controlsPool.RemoveAt(lastIndex);
                NGUITools.SetActiveSelf(item.gameObject, true);

                LaoyutItemCache cache;
                if (_widgetSubscribers.TryGetValue(item, out cache))
                {
                    cache.Enable();
                }
            }

            return item;
        }

        /// <summary>
        /// Only active widgets are pooled, so freeing the same widget twice adds it once; its
        /// context is cleared and size notifications stop while it waits.
        /// </summary>
        private void FreeGameObject(UIWidget o)
        {
            if (o != null && o.gameObject.activeSelf)
            {
                var context = o.GetComponent<ItemDataContext>();
                if (context != null)
                {
                    context.SetContext(null);
                }
                o.name = "unused";
                NGUITools.SetActiveSelf(o.gameObject, false);
                _controlsPool.Add(o);

                LaoyutItemCache cache;
                if (!_widgetSubscribers.TryGetValue(o, out cache))
                {
                    return;
                }
                cache.Disable();
            }
        }

        /// <summary>
        /// Unsubscribes and forgets every cached widget; pooled objects are destroyed only when
        /// destroyObjects is true and are otherwise just dropped from the pool.
        /// </summary>
        private void PurgePool(bool destroyObjects)
        {
            foreach (var pair in _widgetSubscribers)
            {
                pair.Value.Disable();
            }
            _widgetSubscribers.Clear();
            foreach (var controlse in _controlsPool)
            {
                var item = controlse;
                if (destroyObjects && item.gameObject)
                {
                    Destroy(item.gameObject);
                }
            }
            _controlsPool.Clear();
        }

        /// <summary>
        /// Null for a layout type without an engine; the new layout gets this controller as its
        /// provider.
        /// </summary>
        private LayoutBase<UIWidget> InitLayout()
        {
            LayoutBase<UIWidget> layout;
            switch (LayoutType)
            {
                case ControlsLayoutType.Vertical:
                    layout = new VerticalVirtualLayout<UIWidget>();
                    break;
                default:
                    return null;
            }
            layout.Provider = this;
            return layout;
        }

        /// <summary>
        /// Anchors both horizontal edges to the container; FitToParent zeroes the offsets so
        /// widgets span the container width.
        /// </summary>
        private void SetControlAnchors(UIWidget widget)
        {
            widget.updateAnchors = AnchorUpdate;
            widget.leftAnchor.target = transform;
            widget.leftAnchor.rect = _container;
            widget.rightAnchor.target = transform;
            widget.rightAnchor.rect = _container;

            switch (HorizontalAnchors)
            {
                case ControlsHorizontalAnchors.FitToParent:
                    widget.rightAnchor.absolute = 0;
                    widget.leftAnchor.absolute = 0;
                    break;
                default:
                    return;
            }
            widget.UpdateAnchors();
        }

        /// <summary>
        /// At index 0 or at the last item it remembers that edge; otherwise it takes the midpoint
        /// of IndexStart and IndexEnd rounded away from zero, so 4 and 9 give 7.
        /// </summary>
        private void RememberPosition()
        {
            if (!RememberScrollPosition)
            {
                return;
            }
            
            if (Layout.IndexStart == 0)
            {
                _lastScrollPosition = Layout.IndexStart;
                return;
            }

            if (Layout.IndexEnd == _count - 1)
            {
                _lastScrollPosition = Layout.IndexEnd;
                return;
            }

            var center = (double)(Layout.IndexEnd + Layout.IndexStart) / 2;
            _lastScrollPosition = (int)Math.Round(center, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Negative y checks whether IndexStart is 0, otherwise whether IndexEnd is the last item;
        /// false before the layout exists.
        /// </summary>
        private bool GetIsLastIndex(Vector3 offset)
        {
            if (_layout == null)
            {
                return false;
            }
            var fromStartToEnd = _layout.IsOffsetFromStartToEnd(offset);
            return !fromStartToEnd ? _layout.IndexEnd == _count - 1 : _layout.IndexStart == 0;
        }
    }
}
