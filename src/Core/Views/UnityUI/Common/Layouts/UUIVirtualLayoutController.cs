/*
 * Virtualizes a vertical list that a camera scrolls through: only the items covering the visible
 * band, plus up to ExtraItems beyond it, get a GameObject. Each object is cloned from Template,
 * bound to the IContextCollection entry of its index, and recycled through a pool when hidden.
 * Each frame Update maps the camera position into this transform's local y. When the view's top or
 * bottom edge leaves its recorded border band, RepositionChildren trims and adds items, places the
 * visible children in index order, pools the surplus and then sets the drag camera's bounds. The
 * layout-group overrides route Unity's layout passes into that method, after sorting children so
 * visible ones come in index order. Pivot decides direction: Top lays indices downward from 0,
 * Bottom starts at the last index and stacks upward, and all steps share the index range and
 * edge-position fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.UnityUI.Common.Cameras;
using Assets.Core.Views.UnityUI.Extensions.UI;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;
using UnityEngine.UI;
using Math = System.Math;

namespace Assets.Core.Views.UnityUI.Common.Layouts
{
    public class UUIVirtualLayoutController : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Top anchors the list to the parent's top edge with index 0 first; any other value
        /// anchors it to the bottom edge, and the collection setter then starts from the last
        /// index.
        /// </summary>
        public PivotType Pivot;
        public UUIDragCamera DragCamera;
        public RectTransform CameraRoot;
        public RectTransform CameraRect;
        public RectTransform DragCameraRect;
        public RectTransform CameraBoundsRect;
        public RectTransform FormRootRect;
        public GameObject Template;
        public Vector2 Gap;

        /// <summary>
        /// Number of off-screen items kept beyond the view as a margin; Start forces it to 0 for a
        /// bottom pivot, which also makes DeleteItemsAbove pool every item it finds above the view.
        /// </summary>
        public int ExtraItems = 5;

        private Transform _cameraTransform;
        private RectOnChangeNotifier _cameraRectNotifier;
        /// <summary>
        /// Hidden item objects waiting for reuse; ReuseOrAdd takes from the end, MoveToPoolItem
        /// appends.
        /// </summary>
        private readonly List<GameObject> _pool = new List<GameObject>();
        /// <summary>
        /// Index-keyed entries are overwritten but not removed when an object is pooled, so index
        /// lookups elsewhere check Index &gt; -1 and compare the bound context before trusting an
        /// entry.
        /// </summary>
        private readonly ObjectsMap _instancesMap = new ObjectsMap();
        private IContextCollection _collectionContexts;
        private int _collectionContextsCount;
        private int _childrenCount;
        /// <summary>
        /// -1 means no selection; a value above 0 suppresses adding items above the view until a
        /// drag starts.
        /// </summary>
        private int _itemIndexSelected = -1;
        /// <summary>
        /// For a top pivot, start is the first shown index and end is one past the last (start +
        /// shown count); for a bottom pivot, end is start minus the shown count, the next unshown
        /// index below.
        /// </summary>
        private int _itemIndexStart;
        private int _itemIndexEnd;
        private int _itemIndexMax;
        /// <summary>
        /// Local y of the outer edges of the first and last placed items; adding or pooling items
        /// shifts them by the items' stored heights.
        /// </summary>
        private float _itemPositionStart;
        private float _itemPositionEnd;
        /// <summary>
        /// Upper and lower edge of the camera's visible band in this transform's local y, refreshed
        /// by UpdateViewPositions.
        /// </summary>
        private float _viewPositionStart;
        private float _viewPositionEnd;
        /// <summary>
        /// Bands around the items nearest each view edge, recorded while placing children; Update
        /// re-lays the list only when a view edge leaves its band.
        /// </summary>
        private float _borderTopPositionStart;
        private float _borderTopPositionEnd;
        private float _borderBottomPositionStart;
        private float _borderBottomPositionEnd;
        /// <summary>
        /// Set by AddOneItemAbove so that the next ReuseOrAdd call resets _itemPositionStart to 0.
        /// </summary>
        private bool _addOneItemAbove;

        private Transform _dragCameraRectTransform;
        /// <summary>
        /// While true, Update does nothing and ResetList returns at once; ResetCameraPosition
        /// clears it when it finishes.
        /// </summary>
        protected bool _resetCameraStarted;
        /// <summary>
        /// Records a ResetList call made while inactive, so that OnEnable can run it.
        /// </summary>
        private bool _isNeedToReset;
        /// <summary>
        /// When true, pooled items are hidden by CanvasGroup alpha 0 instead of SetActive(false);
        /// GetChildren, GetChildrenCount, SortImpl and ReuseOrAdd all read visibility the same way.
        /// </summary>
        private bool _useAlpha = true;
        
        /// <summary>
        /// Collects children found unneeded during the placement loop; they are pooled after the
        /// loop, last found first, so the first found is the next one reused.
        /// </summary>
        private List<GameObject> _moveToPoolList = new List<GameObject>();

        /// <summary>
        /// Raised only for a top pivot by CheckCameraForBounds, with _itemIndexMax as argument,
        /// when the last item is shown and the view's lower edge is below it.
        /// </summary>
        [HideInInspector]
        public event Action<int> OnLastIndexReached;

        public IContextCollection CollectionContexts
        {
            // Null or empty input resets the list. Otherwise the setter caches the count and last
            // index. For a bottom pivot it also restarts both indices at the last item, pools all
            // visible children, schedules a camera reset and refreshes the view band before the
            // layout pass. A top pivot keeps its current indices.
            set
            {
                _collectionContexts = value;
                if (_collectionContexts == null || _collectionContexts.Count == 0)
                {
                    ResetList();
                    return;
                }
                _collectionContextsCount = _collectionContexts.Count;
                _itemIndexMax = _collectionContextsCount - 1;

                if (!ListPivotIsTop)
                {
                    _itemIndexStart = _itemIndexMax;
                    _itemIndexEnd = _itemIndexMax;
                    _itemPositionStart = 0;
                    _itemPositionEnd = 0;
                    _childrenCount = 0;
                    foreach (var rt in GetChildren())
                    {
                        MoveToPoolItem(rt.gameObject);
                    }
                    StartCoroutine(ResetCameraPosition());
                    UpdateViewPositions();
                }
                
                RepositionChildren();
            }
        }

        public int ScrollToIndex
        {
            get { return _itemIndexSelected; }
            // Records the selection; CalculateStartIndex resets the list if it has content and
            // makes the next layout begin at this index.
            set
            {
                _itemIndexSelected = value;
                CalculateStartIndex();
            }
        }

        public bool ListPivotIsTop { get { return Pivot == PivotType.Top; } }

        /// <summary>
        /// Sorting here means the following vertical pass sees hidden children first and visible
        /// ones in index order, the order RepositionChildren depends on.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
            rectChildren.Sort(SortImpl);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical()
        {
            // Vertical placement is not left to the base class: SetLayoutVertical below runs the
            // virtual placement instead.
            CalcAlongAxis(1, true);
        }

        public override void SetLayoutVertical()
        {
            RepositionChildren();
        }

        /// <summary>
        /// Anchors stretch the width along the parent's top or bottom edge, matching where index
        /// positions start.
        /// </summary>
        protected override void Start()
        {
            if (ListPivotIsTop)
            {
                rectTransform.anchorMin = new Vector2(0f, 1f);
                rectTransform.anchorMax = new Vector2(1f, 1f);
            }
            else
            {
                rectTransform.anchorMin = new Vector2(0f, 0f);
                rectTransform.anchorMax = new Vector2(1f, 0f);
            }

            if (CameraBoundsRect == null)
            {
                ThrowError("CameraBoundsRect");
            }

            if (!ListPivotIsTop)
            {
                ExtraItems = 0;
            }

            // Computes the view band and schedules a camera reset once references exist.
            OnCameraRectChange();
        }

        /// <summary>
        /// References are checked in order and a missing one throws via ThrowError.
        /// _cameraTransform and _dragCameraRectTransform must be set before UpdateViewPositions can
        /// run.
        /// </summary>
        protected override void OnEnable()
        {
            if (DragCamera == null)
            {
                ThrowError("DragCamera");
                return;
            }
            DragCamera.OnBeginDragEvent += OnBeginDrag;
            _cameraTransform = DragCamera.Camera.transform;
            if (DragCameraRect == null)
            {
                ThrowError("DragCameraRect");
                return;
            }
            _dragCameraRectTransform = DragCameraRect.transform;
            if (CameraRect == null)
            {
                ThrowError("CameraRect");
                return;
            }
            if (_isNeedToReset)
            {
                _isNeedToReset = false;
                ResetList();
            }

            // Without a RectOnChangeNotifier on CameraRect the method returns before the first
            // camera-rect refresh and no resize subscription is made.
            _cameraRectNotifier = CameraRect.gameObject.GetComponent<RectOnChangeNotifier>();
            if (_cameraRectNotifier == null)
            {
                return;
            }

            OnCameraRectChange();
            _cameraRectNotifier.Subscribe(OnCameraRectChange);
        }

        protected override void OnDisable()
        {
            DragCamera.OnBeginDragEvent -= OnBeginDrag;
            // Cleared so that a reset started before disabling cannot leave Update and ResetList
            // blocked after re-enabling.
            _resetCameraStarted = false;
            if (_cameraRectNotifier != null)
            {
                _cameraRectNotifier.Unsubscribe(OnCameraRectChange);
            }
        }

        /// <summary>
        /// Each frame, unless a camera reset is pending, checks whether the view still sits inside
        /// the recorded border bands. All values are truncated to int. Top tolerance is padding.top
        /// above and Gap.y below; bottom tolerance is Gap.y above and padding.bottom below.
        /// Example: band -100..-160, Gap.y 10, padding.top 0. A view top edge at -120 passes; at
        /// -90 it fails both tests, so the list is repositioned.
        /// </summary>
        public void Update()
        {
            if (_resetCameraStarted)
            {
                return;
            }

            UpdateViewPositions();

            var upBorder = ((int)_viewPositionStart <= (int)_borderTopPositionStart || Math.Abs((int)_borderTopPositionStart - (int)_viewPositionStart) <= padding.top) && ((int)_viewPositionStart >= (int)_borderTopPositionEnd || Math.Abs((int)_viewPositionStart - (int)_borderTopPositionEnd) < Gap.y);
            var downBorder = ((int)_viewPositionEnd <= (int)_borderBottomPositionStart || Math.Abs((int)_borderBottomPositionStart - (int)_viewPositionEnd) < Gap.y) && ((int)_viewPositionEnd >= (int)_borderBottomPositionEnd || Math.Abs((int)_viewPositionEnd - (int)_borderBottomPositionEnd) <= padding.bottom);

            if (!upBorder || !downBorder)
            {
                RepositionChildren();
            }
        }

        /// <summary>
        /// Main placement pass. It first trims and adds items above the view; if either changed
        /// anything, it runs a full layout pass, which re-enters through SetLayoutVertical.
        /// Otherwise it walks visible children from _itemPositionStart, placing each and recording
        /// border bands, pools unneeded ones, and then adds below or settles camera bounds.
        /// </summary>
        private void RepositionChildren()
        {
            // A zero-height CameraRect gives no usable view band, so nothing is placed.
            if (_collectionContexts == null || Math.Abs(CameraRect.rect.height) < 0.0001f)
            {
                return;
            }

            var isDeleted = DeleteItemsAbove();
            var isAdded =  AddItemsAbove();
            if (isDeleted || isAdded)
            {
                ActualizeChildren();
                return;
            }

            // The first placed item is offset by padding instead of Gap.y. Border bands are
            // recorded once per pass. For a top pivot, topCount limits how many items stay past
            // the view's lower edge.
            bool addedFirstElement = true;
            bool defineBorderLimit = true;
            bool cameraRectReached = false;
            int topCount = ExtraItems;
            float position = _itemPositionStart;
            _childrenCount = 0;
            
            _moveToPoolList.Clear();
            foreach (RectTransform rt in GetChildren())
            {
                ItemData data;
                if (!_instancesMap.TryGetValue(rt.gameObject, out data))
                {
                    // A child missing from the map abandons the whole pass.
                    return;
                }
                var itemId = data.Index;
                // Pools a child whose context is gone, or, for a top pivot with not every item
                // shown, any child after ExtraItems more items were placed past the view's lower
                // edge.
                if (_collectionContexts[itemId] == null || (GetChildrenCount() != _collectionContextsCount && ListPivotIsTop && cameraRectReached == true && topCount == 0))
                {
                    _moveToPoolList.Add(rt.gameObject);
                    continue;
                }

                if (addedFirstElement)
                {
                    _itemIndexStart = itemId;
                }
                SetChildHeight(rt, position);

                var currentSize = rt.rect.size;
                // Zero height means the child was not measured yet; forcing a rebuild re-enters
                // the layout passes, so this pass stops.
                if (Math.Abs(currentSize.y) < float.Epsilon)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                    return;
                }

                if (ListPivotIsTop)
                {
                    // Top pivot walks downward, so position becomes this item's lower edge.
                    // Example: start 0, heights 100, padding.top 10, Gap.y 5 gives -110, then
                    // -215.
                    position -= currentSize.y + (addedFirstElement ? padding.top : Gap.y);
                }
                else
                {
                    // Bottom pivot walks upward, so position becomes this item's upper edge.
                    position += currentSize.y + (addedFirstElement ? padding.bottom : Gap.y);
                    // An item whose upper edge is still below the view is pooled. The start edge
                    // and start index move past it, and the next child continues from here.
                    if (GetChildrenCount() != _collectionContextsCount && position < _viewPositionEnd)
                    {
                        _itemPositionStart = position + Gap.y - padding.bottom;
                        addedFirstElement = false;
                        MoveToPoolItem(rt.gameObject);
                        --_itemIndexStart;
                        continue;
                    }
                }

                // False means the child was unmapped or bound to another context and has been
                // rebound, so its height may differ and the whole pass restarts.
                if (!SetItemPosition(rt, position, itemId, currentSize))
                {
                    RepositionChildren();
                    return;
                }

                addedFirstElement = false;
                ++_childrenCount;

                if (defineBorderLimit)
                {
                    // The first item reaching into the view across its top edge (top pivot) or
                    // bottom edge (bottom pivot) fixes the near border band from that item's
                    // extent and the gap.
                    if ((ListPivotIsTop && position < _viewPositionStart) || (!ListPivotIsTop && position > _viewPositionEnd))
                    {
                        defineBorderLimit = false;

                        if (ListPivotIsTop)
                        {
                            _borderTopPositionEnd = position;
                            _borderTopPositionStart = _borderTopPositionEnd + currentSize.y + Gap.y;
                        }
                        else
                        {
                            _borderBottomPositionStart = position - padding.bottom;
                            _borderBottomPositionEnd = _borderBottomPositionStart - currentSize.y;
                        }
                    }
                }

                if (!cameraRectReached)
                {
                    // Until the view's far edge is reached, each qualifying item overwrites the
                    // far border band, so the last one before that wins.
                    if ((ListPivotIsTop && position - currentSize.y < _viewPositionEnd) || (!ListPivotIsTop && position - currentSize.y < _viewPositionStart))
                    {
                        if (ListPivotIsTop)
                        {
                            _borderBottomPositionEnd = position - padding.bottom;
                            _borderBottomPositionStart = _borderBottomPositionEnd + currentSize.y + Gap.y;
                        }
                        else
                        {
                            _borderTopPositionStart = position;
                            _borderTopPositionEnd = _borderTopPositionStart - currentSize.y - Gap.y;
                        }
                    }
                }

                if (cameraRectReached && topCount > 0)
                {
                    topCount--;
                }

                // The far edge counts as reached once an item edge passes the view's lower edge
                // (top pivot) or upper edge (bottom pivot).
                if (!cameraRectReached && ((ListPivotIsTop && position < _viewPositionEnd) || (!ListPivotIsTop && position > _viewPositionStart)))
                {
                    cameraRectReached = true;
                }
            }

            while (_moveToPoolList.Count > 0)
            {
                var index = _moveToPoolList.Count-1;
                var go = _moveToPoolList[index];
                _moveToPoolList.RemoveAt(index);
                MoveToPoolItem(go);
            }

            // Stores the exclusive end index and end edge that AddItemsBelow continues from.
            if (ListPivotIsTop)
            {
                _itemIndexEnd = _itemIndexStart + _childrenCount;
            }
            else
            {
                _itemIndexEnd = _itemIndexStart - _childrenCount;
            }
            _itemPositionEnd = position;
            if (AddItemsBelow())
            {
                ActualizeChildren();
                return;
            }

            CheckCameraForBounds();
        }

        /// <summary>
        /// Runs the four layout steps in Unity's order, so the sort in the horizontal step happens
        /// before vertical placement.
        /// </summary>
        private void ActualizeChildren()
        {
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            CalculateLayoutInputVertical();
            SetLayoutVertical();
        }

        /// <summary>
        /// Sizes the child vertically to the larger of its min and preferred heights at the given
        /// y; SetItemContext calls it with 0 only to measure.
        /// </summary>
        private void SetChildHeight(RectTransform rect, float pos)
        {
            float minSize = LayoutUtility.GetMinSize(rect, 1);
            float prefSize = LayoutUtility.GetPreferredSize(rect, 1);
            float size = Math.Max(minSize, prefSize);
            SetChildAlongAxis(rect, 1, pos, size);
        }

        /// <summary>
        /// Converts an edge position into a pivot-based localPosition. For a top pivot, position is
        /// the lower edge: height 100, pivot 0.5, edge -110 gives -60. For a bottom pivot, position
        /// is the upper edge. Position.y keeps the edge value, and Height includes Gap.y.
        /// </summary>
        private bool SetItemPosition(RectTransform item, float position, int index, Vector2 size)
        {
            float pos;
            var pivot = item.pivot.y;
            if (ListPivotIsTop)
            {
                pos = size.y * pivot + position;
            }
            else
            {
                pos = position - size.y * (1 - pivot);
            }

            var newPos = new Vector3(item.transform.localPosition.x, pos);
            item.transform.localPosition = newPos;

            ItemData itemData;
            if (!_instancesMap.TryGetValue(item.gameObject, out itemData))
            {
                return false;
            }
            // A rebind returns false so the caller redoes the pass with the new height.
            if (itemData.Idc.Context != _collectionContexts[index])
            {
                SetItemContext(item.gameObject, index);
                return false;
            }
            itemData.Height = size.y + Gap.y;

            itemData.Position = new Vector3(item.transform.localPosition.x, position, item.transform.localPosition.z);

            return true;
        }

        /// <summary>
        /// Finds items lying wholly above the view, starting at the first index (top pivot) or at
        /// end+1 (bottom pivot). Trimming happens only when at least 2 × ExtraItems exist. It keeps
        /// the ExtraItems at the end of that list and pools the rest, moving the start or end index
        /// and edge by each pooled item. Example: ExtraItems 5 with 12 found pools 7.
        /// </summary>
        private bool DeleteItemsAbove()
        {
            int counter = 0;
            if (ListPivotIsTop && GetChildrenCount() == _collectionContextsCount)
            {
                return false;
            }
            List<ItemData> list;
            if (ListPivotIsTop)
            {
                CalculateExtraItemsAbove(_itemIndexStart, _itemPositionStart, out list);
            }
            else
            {
                CalculateExtraItemsAbove(_itemIndexEnd + 1, _itemPositionEnd, out list);
            }
            if (list.Count == 0 || list.Count < 2 * ExtraItems)
            {
                return counter > 0;
            }

            var listCount = list.Count - 1;
            var extraItems = ExtraItems;
            for (var i = listCount; i >= 0; --i)
            {
                if (extraItems > 0)
                {
                    --extraItems;
                    continue;
                }

                ItemData data = list[i];
                GameObject go = data.RectTransform.gameObject;
                MoveToPoolItem(go);
                if (ListPivotIsTop)
                {
                    _itemIndexStart++;
                    _itemPositionStart -= data.Height;
                }
                else
                {
                    _itemIndexEnd++;
                    _itemPositionEnd -= data.Height;
                }
                counter++;
            }

            return counter > 0;
        }

        private bool AddItemsAbove()
        {
            int counter = 0;
            // A selection above 0 keeps items from being added above until OnBeginDrag clears it.
            if (_itemIndexSelected > 0)
            {
                return false;
            }

            if (ListPivotIsTop && _itemIndexStart <= 0)
            {
                return false;
            }

            // Top pivot adds one item above at a time while the start edge is below the view's top
            // edge. Bottom pivot does the same with the end index and edge; ReuseOrAdd raises the
            // edge by each added height.
            if (ListPivotIsTop)
            {
                while (_itemPositionStart < _viewPositionStart)
                {
                    if (!ReuseOrAdd(1, ref _itemIndexStart, true))
                    {
                        break;
                    }

                    counter++;
                    if (ListPivotIsTop && _addOneItemAbove)
                    {
                        _addOneItemAbove = false;
                    }
                }
            }
            else
            {
                while (_itemPositionEnd < _viewPositionStart)
                {
                    if (!ReuseOrAdd(1, ref _itemIndexEnd, true))
                    {
                        break;
                    }

                    counter++;
                    if (ListPivotIsTop && _addOneItemAbove)
                    {
                        _addOneItemAbove = false;
                    }
                }
            }

            if (counter == 0)
            {
                return false;
            }

            // After the view edge is covered, a margin of extra items is added above the view.
            if (ListPivotIsTop)
            {
                AddExtraItemsAbove(ref counter);
            }
            else
            {
                if (_itemIndexMax >= _itemIndexEnd && ExtraItems > 0)
                {
                    AddExtraItemsAbove(ref counter);
                }
            }

            return counter > 0;
        }

        /// <summary>
        /// Adds margin items only when none lie above the view yet, children exist and ExtraItems
        /// is positive. The count is capped by the distance to the collection's boundary: a
        /// top-pivot start index of 3 with ExtraItems 5 adds 3. The counter grows by the requested
        /// count whatever ReuseOrAdd returns.
        /// </summary>
        private void AddExtraItemsAbove(ref int counter)
        {
            if (_itemIndexSelected > 0)
            {
                return;
            }
            List<ItemData> list;
            if (ListPivotIsTop)
            {
                CalculateExtraItemsAbove(_itemIndexStart, _itemPositionStart, out list);
            }
            else
            {
                CalculateExtraItemsAbove(_itemIndexEnd + 1, _itemPositionEnd, out list);
            }
            if (list.Count != 0 || GetChildrenCount() == 0 || ExtraItems <= 0)
            {
                return;
            }

            int count = ExtraItems;
            int diff = (ListPivotIsTop ? _itemIndexStart : _itemIndexMax - _itemIndexEnd);
            if (diff < ExtraItems)
            {
                count = diff;
            }
            if (ListPivotIsTop)
            {
                ReuseOrAdd(count, ref _itemIndexStart, true);
            }
            else
            {
                ReuseOrAdd(count, ref _itemIndexEnd, true);
            }

            counter += count;
        }

        /// <summary>
        /// Adds items one by one while the end edge is still at or above the view's lower edge and
        /// indices remain. End is exclusive for a top pivot, so end == max still leaves the last
        /// index to add. Margin items follow only when ExtraItems is positive.
        /// </summary>
        private bool AddItemsBelow()
        {
            int counter = 0;
            if (ListPivotIsTop)
            {
                while (_itemPositionEnd >= _viewPositionEnd && _itemIndexMax >= _itemIndexEnd)
                {
                    if (!ReuseOrAdd(1, ref _itemIndexEnd, false))
                    {
                        break;
                    }
                    counter++;
                }
            }
            else
            {
                while (_itemPositionStart - Gap.y > _viewPositionEnd && _itemIndexStart < _itemIndexMax)
                {
                    if (!ReuseOrAdd(1, ref _itemIndexStart, false))
                    {
                        break;
                    }
                    counter++;
                }
            }
            if (counter == 0)
            {
                return false;
            }

            if (ExtraItems <= 0)
            {
                return counter > 0;
            }

            if (ListPivotIsTop)
            {
                if (_itemIndexMax >= _itemIndexEnd)
                {
                    AddExtraItemsBelow(ref counter);
                }
            }
            else
            {
                if (_itemIndexStart > 0)
                {
                    AddExtraItemsBelow(ref counter);
                }
            }

            return counter > 0;
        }

        /// <summary>
        /// Walks already-mapped items back from the last placed one, counting those that end before
        /// the view's lower edge. Margin items are added only when that count is zero, capped by
        /// max minus the end index.
        /// </summary>
        private void AddExtraItemsBelow(ref int counter)
        {
            if (_itemIndexSelected > 0 || (!ListPivotIsTop && _itemIndexStart == _itemIndexMax))
            {
                return;
            }
            
            ItemData existed;
            var index = (ListPivotIsTop ? _itemIndexEnd - 1 : _itemIndexStart);
            var position = (ListPivotIsTop ? _itemPositionEnd : _itemPositionStart);
            var rowCount = 0;
            while (_instancesMap.TryGetValue(index, out existed))
            {
                var height = existed.Height;
                if (ListPivotIsTop)
                {
                    if (position + height >= _viewPositionEnd)
                    {
                        break;
                    }
                }
                else
                {
                    if (position <= _viewPositionEnd)
                    {
                        break;
                    }
                }

                rowCount++;
                if (ListPivotIsTop)
                {
                    position += height;
                }
                else
                {
                    position -= height;
                }
                --index;
            }

            if (rowCount != 0 || GetChildrenCount() == 0 || ExtraItems <= 0)
            {
                return;
            }

            int diff = _itemIndexMax - _itemIndexEnd;
            int count = ExtraItems;
            if (diff < ExtraItems)
            {
                count = diff;
            }
            if (ListPivotIsTop)
            {
                ReuseOrAdd(count, ref _itemIndexEnd, false);
            }
            else
            {
                ReuseOrAdd(count, ref _itemIndexStart, false);
            }

            counter += count;
        }

        /// <summary>
        /// Unmapped objects are ignored. Hiding, renaming, setting Index to -1 and clearing
        /// Position mark the item as free, and its index entry in the map is left in place.
        /// </summary>
        private void MoveToPoolItem(GameObject go)
        {
            ItemData data;
            if (!_instancesMap.TryGetValue(go, out data))
            {
                return;
            }

            if (_useAlpha)
            {
                data.CanvasGroup.alpha = 0f;
            }
            else
            {
                go.SetActive(false);
            }

            go.name = "pool";
            data.Index = -1;
            data.Position = Vector3.zero;
            _pool.Add(go);
        }

        /// <summary>
        /// Places up to count items next to index in the direction set by pivot and top. Pooled
        /// objects are used first, then new ones from Template. Ids already shown with the same
        /// context are skipped without using up count. Example: top pivot, start 4, count 2, top
        /// true gives ids 3 and 2, and index ends at 2. A null context stops early and returns
        /// false without shifting the edge positions.
        /// </summary>
        private bool ReuseOrAdd(int count, ref int index, bool top)
        {
            var heights = 0f;
            var ind = index;
            while (count > 0 && _pool.Count > 0)
            {
                // Pre- or post-step matches each index's meaning. The top-pivot start is shown, so
                // the next one above is start-1. The exclusive top-pivot end is used as it is and
                // then advanced. Bottom pivot mirrors both cases.
                var id = ListPivotIsTop ? (top ? --ind : ind++) : (top ? ind-- : ++ind);
                if (_collectionContexts[id] == null)
                {
                    return false;
                }
                ItemData itemData;
                if (_instancesMap.TryGetValue(id, out itemData))
                {
                    var isActive = _useAlpha ? itemData.CanvasGroup.alpha > 0f : itemData.RectTransform.gameObject.activeSelf;
                    if (itemData.Index > -1 && isActive && _collectionContexts != null && itemData.Idc.Context == _collectionContexts[id])
                    {
                        continue;
                    }
                }
                var lastPoolIndex = _pool.Count - 1;
                var go = _pool[lastPoolIndex];
                _pool.RemoveAt(lastPoolIndex);
                if (_useAlpha)
                {
                    ItemData pooledData;
                    if (_instancesMap.TryGetValue(go, out pooledData))
                    {
                        pooledData.CanvasGroup.alpha = 1f;
                    }
                }
                else
                {
                    go.SetActive(true);
                }
                // Written per item, so an early return leaves index at the last id taken.
                index = ind;
                var data = SetItemContext(go, id);
                heights += data.Height;
                count--;
            }
            while (count > 0)
            {
                var id = ListPivotIsTop ? (top ? --ind : ind++) : (top ? ind-- : ++ind);
                if (_collectionContexts != null && _collectionContexts[id] == null)
                {
                    return false;
                }
                ItemData itemData;
                if (_instancesMap.TryGetValue(id, out itemData))
                {
                    var isActive = _useAlpha ? itemData.CanvasGroup.alpha > 0f : itemData.RectTransform.gameObject.activeSelf;
                    if (itemData.Index > -1 && isActive && _collectionContexts != null && itemData.Idc.Context == _collectionContexts[id])
                    {
                        continue;
                    }
                }
                index = ind;
                var data = AddItem(id);
                heights += data.Height;
                count--;
            }
            // Moves the edge on the side items were added to by their summed heights, which
            // include Gap.y.
            if (top)
            {
                if (ListPivotIsTop)
                {
                    _itemPositionStart += heights;
                } else
                {
                    _itemPositionEnd += heights;
                }
            }
            else
            {
                if (ListPivotIsTop)
                {
                    _itemPositionEnd -= heights;
                }
                else
                {
                    _itemPositionStart -= heights;
                }
            }

            if (_addOneItemAbove)
            {
                _itemPositionStart = 0;
                _addOneItemAbove = false;
            }

            return true;
        }

        /// <summary>
        /// Clones Template as a child; the init callback must assign idc before AddChildWithInit
        /// returns, since it is read right after.
        /// </summary>
        private ItemData AddItem(int index)
        {
            ItemDataContext idc = null;
            gameObject.AddChildWithInit(
                Template,
                go =>
                {
                    idc = go.GetOrAddComponent<ItemDataContext>();
                    idc.ForceBindingsUpdate = true;
                });

            var itemObject = idc.gameObject;
            return SetItemContext(itemObject, index);
        }

        /// <summary>
        /// Binds a context to an object and measures it. A null context throws. A first-seen object
        /// gets a new ItemData with a CanvasGroup ensured. The entry is registered under both the
        /// object and the index, and the index entry replaces whatever held that index before.
        /// </summary>
        private ItemData SetItemContext(GameObject go, int index)
        {
            var context = _collectionContexts[index];
            if (context == null)
            {
                throw new InvalidOperationException("There are no context data to item index = " + index);
            }
            ItemData instance;
            if (!_instancesMap.TryGetValue(go, out instance))
            {
                instance = new ItemData
                {
                    RectTransform = go.GetComponent<RectTransform>(),
                    Idc = go.GetComponent<ItemDataContext>(),
                    CanvasGroup = go.GetOrAddComponent<CanvasGroup>()
                };
            }
            instance.Index = index;
            go.name = index.ToString(CultureInfo.InvariantCulture);
            instance.Idc.SetContext(context);
            SetChildHeight(instance.RectTransform, 0);
            instance.Height = instance.RectTransform.rect.height + Gap.y;
            _instancesMap[go] = instance;
            _instancesMap[index] = instance;

            return instance;
        }

        /// <summary>
        /// No effect while a camera reset is pending; an inactive list defers to OnEnable. Stops
        /// the camera, zeroes positions and counts, pools every visible child and re-sorts, then
        /// schedules a camera reset. The start index survives when a selection exists, which
        /// CalculateStartIndex relies on.
        /// </summary>
        public void ResetList()
        {
            if (_resetCameraStarted)
            {
                return;
            }
            if (!IsActive())
            {
                _isNeedToReset = true;
                return;
            }

            DragCamera.StopMoving(true);

            if (_itemIndexSelected < 0)
            {
                _itemIndexStart = 0;
            }

            _itemIndexEnd = 0;
            _itemPositionStart = 0;
            _itemPositionEnd = 0;
            _viewPositionStart = 0;
            _viewPositionEnd = 0;
            _childrenCount = 0;
            foreach (var rt in GetChildren())
            {
                MoveToPoolItem(rt.gameObject);
            }
            CalculateLayoutInputHorizontal();
            if (_cameraTransform != null && IsActive())
            {
                _resetCameraStarted = true;
                StartCoroutine(ResetCameraPosition());
            }
        }

        private void OnCameraRectChange()
        {
            UpdateViewPositions();
            StartCoroutine(ResetCameraPosition());
        }

        /// <summary>
        /// A user drag drops the selection and the camera bounds, so items can be added above
        /// again.
        /// </summary>
        private void OnBeginDrag()
        {
            _itemIndexSelected = -1;
            DragCamera.RectForBounds = null;
        }

        private static void ThrowError(string pName)
        {
            throw new NullReferenceException(string.Format("VirtualLayoutOnCameraController. {0} is missing.", pName));
        }

        /// <summary>
        /// Lazy filter over rectChildren; with alpha mode each child needs a CanvasGroup, which
        /// SetItemContext adds.
        /// </summary>
        public IEnumerable<RectTransform> GetChildren()
        {
            return _useAlpha ? rectChildren.Where(rt => rt.gameObject.GetComponent<CanvasGroup>().alpha > 0f) : rectChildren;
        }

        public int GetChildrenCount()
        {
            return _useAlpha ? rectChildren.Count(rt => rt.gameObject.GetComponent<CanvasGroup>().alpha > 0f) : rectChildren.Count;
        }

        /// <summary>
        /// Maps the camera's world position into local y and shifts it half a CameraRect height to
        /// the view's top edge (top pivot) or bottom edge (bottom pivot). It then moves
        /// DragCameraRect there. Example, height 200: camera at -300 with top pivot gives start
        /// -200, end -400; camera at 300 with bottom pivot gives start 400, end 200.
        /// </summary>
        private void UpdateViewPositions()
        {
            var pos = transform.worldToLocalMatrix.MultiplyPoint3x4(_cameraTransform.position).y;

            if (ListPivotIsTop)
            {
                pos += CameraRect.rect.height / 2;
            }
            else
            {
                pos -= CameraRect.rect.height / 2;
            }

            var start = pos - CameraRect.rect.height;
            _dragCameraRectTransform.localPosition = new Vector3(0, pos);
            
            if (ListPivotIsTop)
            {
                _viewPositionStart = pos;
                _viewPositionEnd = start;
            }
            else
            {
                _viewPositionStart = pos + CameraRect.rect.height;
                _viewPositionEnd = pos;
            }
        }

        /// <summary>
        /// Collects mapped, unpooled items with increasing index whose lower edge stays above the
        /// view's top edge, subtracting each Height from position. Example: start 0, heights 110,
        /// view top -250 collects two items, since the third would end at -330.
        /// </summary>
        private void CalculateExtraItemsAbove(int index, float position, out List<ItemData> list)
        {
            list = new List<ItemData>();
            ItemData existed;
            while (_instancesMap.TryGetValue(index, out existed))
            {
                if (existed.Index == -1)
                {
                    break;
                }
                var tempHeight = existed.Height;
                float tempPosition = (position - tempHeight);
                if (tempPosition <= (int)_viewPositionStart)
                {
                    break;
                }
                list.Add(existed);
                position -= tempHeight;
                ++index;
            }
        }

        /// <summary>
        /// Hidden children sort first because false compares below true; two visible children fall
        /// back to index order.
        /// </summary>
        private int SortImpl(RectTransform a, RectTransform b)
        {
            var isActiveA = _useAlpha ? a.gameObject.GetComponent<CanvasGroup>().alpha > 0f : a.gameObject.activeSelf;
            var isActiveB = _useAlpha ? b.gameObject.GetComponent<CanvasGroup>().alpha > 0f : b.gameObject.activeSelf;
            var result = isActiveA.CompareTo(isActiveB);
            if (result != 0 || !isActiveA || !isActiveB)
            {
                return result;
            }
            return SortChildrenByIndex(a, b);
        }

        /// <summary>
        /// Unmapped children count as -1; order is ascending for a top pivot and descending for a
        /// bottom pivot.
        /// </summary>
        protected int SortChildrenByIndex(RectTransform child1, RectTransform child2)
        {
            var c1Id = -1;
            var c2Id = -1;

            ItemData data;
            if (_instancesMap.TryGetValue(child1.gameObject, out data))
            {
                c1Id = data.Index;
            }

            if (_instancesMap.TryGetValue(child2.gameObject, out data))
            {
                c2Id = data.Index;
            }

            return ListPivotIsTop ? c1Id.CompareTo(c2Id) : c2Id.CompareTo(c1Id);
        }

        /// <summary>
        /// A negative selection is ignored; otherwise the list is reset if it has content and
        /// layout restarts at the selected index.
        /// </summary>
        private void CalculateStartIndex()
        {
            if (_itemIndexSelected < 0)
            {
                return;
            }
            if (_itemIndexStart >= 0 && _itemIndexEnd > 0 && _childrenCount > 0)
            {
                ResetList();
            }

            _itemIndexStart = _itemIndexSelected;
        }

        /// <summary>
        /// Converts an item's local y to the camera parent's space and lowers it by half the
        /// CameraRect height, scaled by the scale provider's y, keeping the camera's x and z.
        /// </summary>
        private Vector3 CalculateCameraLocalPosition(float itemPosition)
        {
            var pointOnWorld = transform.localToWorldMatrix.MultiplyPoint3x4(new Vector3(0f, itemPosition, 0f));
            if (_cameraTransform == null)
            {
                return Vector3.zero;
            }
            float calculatedY = _cameraTransform.parent.worldToLocalMatrix.MultiplyPoint3x4(pointOnWorld).y - CameraRect.rect.height/2 * DragCamera.ScaleProvider.localScale.y;

            return new Vector3(_cameraTransform.localPosition.x, calculatedY, _cameraTransform.localPosition.z);
        }

        /// <summary>
        /// Waits one frame, then puts the camera at CameraRoot's position, 100 units lower on z.
        /// When the camera viewport height is below 1, the y is first corrected with
        /// DragCamera.Sign and ToCameraLocal. Clearing the flag re-enables Update and ResetList.
        /// </summary>
        protected virtual IEnumerator ResetCameraPosition()
        {
            yield return null;
            var rootPosition = CameraRoot.position;
            if (DragCamera.Camera.rect.height < 1)
            {
                var h = DragCamera.Camera.rect.height;
                var s = DragCamera.Sign;
                rootPosition.y = rootPosition.y * (2 - h) + (rootPosition.y * (s) - DragCamera.ToCameraLocal(1, CameraRoot.rect.height, 1)/2) * (1 - h) * (-s);
            }
            rootPosition.z = rootPosition.z - 100f;
            _cameraTransform.position = rootPosition;
            
            _resetCameraStarted = false;
        }

        /// <summary>
        /// Clears camera bounds, then handles three cases. All items fit in the view: it re-anchors
        /// or adds an item above, or limits the camera to one view height. Index 0 shown and the
        /// view above it: it bounds from the form root to the list's top. Last index shown and the
        /// view below it: it raises OnLastIndexReached and bounds down to the last item.
        /// </summary>
        private void CheckCameraForBounds()
        {
            DragCamera.RectForBounds = null;
            float boundsHeight;
            var needToReconstraint = false;
            var size = Math.Abs(_itemPositionEnd - _itemPositionStart);
            if (size < CameraRect.rect.height && _childrenCount == _collectionContextsCount)
            {
                if (ListPivotIsTop)
                {
                    _borderBottomPositionEnd = _viewPositionEnd;
                    _borderBottomPositionStart = _borderBottomPositionEnd;
                }
                else
                {
                    _borderTopPositionStart = _viewPositionStart;
                    _borderTopPositionEnd = _borderTopPositionStart;
                }
                // A start edge drifted above 0 is pulled back to 0 at the first index and the pass
                // reruns.
                if (_itemPositionStart > 0f)
                {
                    _itemIndexStart = ListPivotIsTop ? 0 : _itemIndexMax;
                    _itemPositionStart = 0;
                    RepositionChildren();
                    return;
                }
                if (ListPivotIsTop && _itemIndexStart > 0 && _collectionContexts[(_itemIndexStart - 1)]!= null)
                {
                    AddOneItemAbove();
                    return;
                }
                if ((ListPivotIsTop && _viewPositionStart > _itemPositionStart) || (_viewPositionEnd < -CameraRect.rect.height) || (!ListPivotIsTop && _viewPositionEnd < _itemPositionStart) || (_viewPositionStart > CameraRect.rect.height))
                {
                    SetDragCameraBounds(new Vector2(0.5f, ListPivotIsTop ? 1f : 0f), CameraRect.rect.height);
                }

                return;
            }

            ItemData itemData;
            if (_instancesMap.TryGetValue(0, out itemData))
            {
                // Top of item 0. For a top pivot, Position.y is its lower edge, so adding Height
                // minus Gap.y gives its upper edge; for a bottom pivot it is Position.y plus
                // padding.top.
                var tempPositionTop = ListPivotIsTop ? itemData.Position.y + itemData.Height - Gap.y : itemData.Position.y + padding.top;
                // For a bottom pivot, end below 0 means index 0 is shown, since end is one below
                // the lowest shown index.
                if ((ListPivotIsTop && _itemIndexStart == 0) || (!ListPivotIsTop && _itemIndexEnd < 0))
                {
                    if (_viewPositionStart > tempPositionTop)
                    {
                        boundsHeight = CalculateBoundsRectHeight(tempPositionTop) + padding.top;
                        if (ListPivotIsTop)
                        {
                            SetDragCameraBounds(new Vector2(0.5f, 0f), boundsHeight);
                        }
                        else
                        {
                            SetDragCameraBounds(new Vector2(0.5f, 0f), tempPositionTop);
                        }
                    }

                }
            }

            ItemData itemDataMax;
            if (_instancesMap.TryGetValue(_itemIndexMax, out itemDataMax))
            {
                if ((ListPivotIsTop && _itemIndexEnd - 1 == _itemIndexMax) || (!ListPivotIsTop && _itemIndexStart == _itemIndexMax))
                {
                    // For a bottom pivot Position.y is the upper edge, so subtracting Height minus
                    // Gap.y gives the last item's lower edge.
                    var tempPositionBottom = itemDataMax.Position.y - itemDataMax.Height + Gap.y;
                    var viewPosition = ListPivotIsTop ? itemDataMax.Position.y : tempPositionBottom;
                    if (_viewPositionEnd < viewPosition)
                    {
                        if (ListPivotIsTop && OnLastIndexReached != null)
                        {
                            OnLastIndexReached(_itemIndexMax);
                        }

                        if (ListPivotIsTop)
                        {
                            boundsHeight = Math.Abs(itemDataMax.Position.y) + padding.bottom;
                        }
                        else
                        {
                            boundsHeight = CalculateBoundsRectHeight(tempPositionBottom) - padding.bottom;
                        }
                        if (ListPivotIsTop)
                        {
                            // A nonzero bounds height shorter than the view with items still above
                            // makes the list add one item above instead of shrinking the bounds.
                            if (boundsHeight < CameraRect.rect.height && !MathHelper.IsZero(boundsHeight) && _itemIndexStart - 1 >= 0)
                            {
                                AddOneItemAbove();
                                return;
                            }
                        }

                        // The camera is constrained only when the bounds height actually changed.
                        needToReconstraint = !CameraBoundsRect.rect.height.Equals(boundsHeight);
                        SetDragCameraBounds(new Vector2(0.5f, 1f), boundsHeight);

                    }

                    if (ListPivotIsTop)
                    {
                        float selectedPosition = 0;
                        ItemData item;
                        if (_instancesMap.TryGetValue(_itemIndexSelected, out item))
                        {
                            selectedPosition = Math.Abs(item.Position.y) - item.Height;
                        }
                        // With a selection above 0 whose item sits below local 0, the camera jumps
                        // to the last item plus one view height.
                        if (_itemIndexSelected > 0 && selectedPosition > 0f)
                        {
                            _cameraTransform.localPosition = CalculateCameraLocalPosition(itemDataMax.Position.y + CameraRect.rect.height);
                        }
                    }

                    if (!needToReconstraint)
                    {
                        return;
                    }

                    DragCamera.ConstrainToBounds(true);
                }
            }
        }

        /// <summary>
        /// RectTransform.rect.y equals -pivot.y × height, so the product is minus FormRootRect's
        /// height. Example: height 1000, pivot 0.5, position -200 gives |-1000 + 200| = 800.
        /// </summary>
        private float CalculateBoundsRectHeight(float position)
        {
            var pivot = 1 / FormRootRect.pivot.y;
            var height = Math.Abs(pivot * FormRootRect.rect.y - position);

            return height;
        }

        /// <summary>
        /// The flag makes ReuseOrAdd reset the start edge to 0 before the full layout pass.
        /// </summary>
        private void AddOneItemAbove()
        {
            _addOneItemAbove = true;
            ReuseOrAdd(1, ref _itemIndexStart, ListPivotIsTop);
            ActualizeChildren();
        }

        /// <summary>
        /// Setting the pivot first makes the resize grow away from it, and the camera is then
        /// limited to this rect.
        /// </summary>
        private void SetDragCameraBounds(Vector2 pPivot, float pHeight)
        {
            CameraBoundsRect.pivot = pPivot;
            CameraBoundsRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pHeight);
            DragCamera.RectForBounds = CameraBoundsRect;
        }

        public static void SetHeight(RectTransform trans, float newSize)
        {
            SetSize(trans, new Vector2(trans.rect.size.x, newSize));
        }

        /// <summary>
        /// Splits the size change between offsetMin and offsetMax by pivot so the pivot point stays
        /// put. Example: pivot y 0.5 and +20 height move the bottom offset by -10 and the top
        /// offset by +10.
        /// </summary>
        public static void SetSize(RectTransform trans, Vector2 newSize)
        {
            var oldSize = trans.rect.size;
            var deltaSize = newSize - oldSize;
            trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
            trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
        }

        /// <summary>
        /// Adds the next item past the start index, throwing when the start is already index 0, and
        /// lays out again.
        /// </summary>
        public void AddItemAbove()
        {
            if (_itemIndexStart == 0)
            {
                throw new InvalidOperationException("Index already top = " + _itemIndexStart);
            }
            ReuseOrAdd(1, ref _itemIndexStart, true);
            ActualizeChildren();
        }

        /// <summary>
        /// Adds the next item past the end index, throwing once end exceeds the last index.
        /// </summary>
        public void AddItemBelow()
        {
            if (_itemIndexEnd > _itemIndexMax)
            {
                throw new InvalidOperationException("Index already top = " + _itemIndexEnd);
            }
            ReuseOrAdd(1, ref _itemIndexEnd, false);
            ActualizeChildren();
        }

        #region TestInterface

        /// <summary>
        /// Shifts the camera 30 local units up or down.
        /// </summary>
        public void CameraMove(bool up)
        {
            var x = _cameraTransform.localPosition.x;
            var y = _cameraTransform.localPosition.y;
            var z = _cameraTransform.localPosition.z;
            if (up)
            {
                _cameraTransform.localPosition = new Vector3(x, y + 30, z);
            }
            else
            {
                _cameraTransform.localPosition = new Vector3(x, y - 30, z);
            }
        }

        #endregion

        /// <summary>
        /// Per-object state. Index is -1 while pooled, Height includes Gap.y, and Position.y holds
        /// the placement edge, not the pivot position.
        /// </summary>
        private class ItemData
        {
            public RectTransform RectTransform;
            public CanvasGroup CanvasGroup;
            public ItemDataContext Idc;
            public int Index;
            public float Height;
            public Vector3 Position;
        }

        /// <summary>
        /// Two lookups over the same ItemData. Each indexer sets only its own key, so
        /// SetItemContext sets both, and Count reflects object keys only.
        /// </summary>
        private class ObjectsMap
        {
            private readonly Dictionary<GameObject, ItemData> _objects = new Dictionary<GameObject, ItemData>();
            private readonly Dictionary<int, ItemData> _indexes = new Dictionary<int, ItemData>();

            internal bool TryGetValue(GameObject go, out ItemData data)
            {
                return _objects.TryGetValue(go, out data);
            }

            internal bool TryGetValue(int index, out ItemData item)
            {
                return _indexes.TryGetValue(index, out item);
            }

            public ItemData this[int index]
            {
                get { return _indexes[index]; }
                set { _indexes[index] = value; }
            }

            public ItemData this[GameObject go]
            {
                get { return _objects[go]; }
                set { _objects[go] = value; }
            }

            internal void Clear()
            {
                _objects.Clear();
                _indexes.Clear();
            }

            /// <summary>
            /// Removes the index key stored in the item, which is -1 for a pooled item.
            /// </summary>
            internal void Remove(GameObject go)
            {
                ItemData itemData;
                if (!_objects.TryGetValue(go, out itemData))
                {
                    return;
                }
                _indexes.Remove(itemData.Index);
                _objects.Remove(go);
            }

            public int Count
            {
                get { return _objects.Count; }
            }
        }
    }
}
