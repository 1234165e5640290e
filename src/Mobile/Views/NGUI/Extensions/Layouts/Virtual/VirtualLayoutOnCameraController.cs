/*
 * Keeps a virtualized vertical list in which only the rows near the window of a draggable camera
 * have widget instances, either recycled from a pool or instantiated from a template. A context
 * collection supplies one context per row, and assigning it resets the row indices and positions.
 * Each update turns the camera position into view top and bottom edges in list space and compares
 * them with stored border bands. The add and delete helpers extend or trim the run of placed rows,
 * tracked by start and end indices and edge positions, and register each instance under both its
 * GameObject and its row index. The pivot decides whether rows are laid out downward from the top
 * or upward from the bottom, which flips the direction of every index and position step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.ViewModel.Common.Contextes.Core;

using Assets.Mobile.Views.NGUI.Extensions.Cameras;

using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual
{
    /// <summary>
    /// The layout to render a list on virtual DragCamera
    /// </summary>
    [AddComponentMenu("Braredex/UI/Layouts/Virtual Layout On Camera Controller")]
    public class VirtualLayoutOnCameraController : BaseLayout, IItemPostInitProvider
    {
        /// <summary>
        /// Per-instance record. Index is the bound row, or -1 while the instance sits in the pool.
        /// Height is the widget height plus Gap.y. Position keeps the raw layout position the row
        /// was placed at, not the widget's pivot-adjusted y.
        /// </summary>
        class ItemData
        {
            public UIWidget Widget;
            public ItemDataContext Idc;
            public int Index;
            public float Height;
            public Vector3 Position;
        }
        /// <summary>
        /// Two dictionaries that share the same ItemData objects, one keyed by GameObject and one
        /// by row index. The setters only overwrite. Pooling an object leaves both keys in place,
        /// so an index lookup can return a pooled record whose Index is -1.
        /// </summary>
        class ObjectsMap
        {
            private readonly Dictionary<GameObject, ItemData> _objects = new Dictionary<GameObject, ItemData>();
            private readonly Dictionary<int, ItemData> _indexes = new Dictionary<int, ItemData>();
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

            /// <summary>
            /// Counts GameObject keys, so pooled instances that are still registered are included.
            /// </summary>
            public int Count { get { return _objects.Count; } }
            internal bool TryGetValue(GameObject go, out ItemData data)
            {
                return _objects.TryGetValue(go, out data);
            }

            internal bool TryGetValue(int index, out ItemData item)
            {
                return _indexes.TryGetValue(index, out item);
            }

            internal void Clear()
            {
                _objects.Clear();
                _indexes.Clear();
            }

            /// <summary>
            /// Finds the index key through the record's current Index before dropping both entries.
            /// </summary>
            internal void Remove(GameObject go)
            {
                ItemData data;
                if (!_objects.TryGetValue(go, out data))
                    return;
                _indexes.Remove(data.Index);
                _objects.Remove(go);
            }

            internal void Remove(int index)
            {
                ItemData item;
                if (!_indexes.TryGetValue(index, out item))
                    return;
                _indexes.Remove(item.Index);
                _objects.Remove(item.Widget.gameObject);
            }
        }

        /// <summary>
        /// Pivot position for current virtual item list
        /// </summary>
        public enum PivotType
        {
            /// <summary>
            /// List direction from top to bottom
            /// </summary>
            Top,
            /// <summary>
            /// List direction from bottom to top
            /// </summary>
            Bottom,
        }

        /// <summary>
        /// Top padding for virtual list
        /// </summary>
        public float PaddingTop;

        /// <summary>
        /// Bottom padding for virtual list
        /// </summary>
        public float PaddingBottom;

        /// <summary>
        /// Pivot position for current virtual item list
        /// </summary>
        public PivotType Pivot;

        /// <summary>
        /// Virtual camera for the layout
        /// </summary>
        public DraggableCamera DragCamera;

        /// <summary>
        /// Camera rect for the virtual camera
        /// </summary>
        public UIWidget CameraRect;

        /// <summary>
        /// Camera drag container for the virtual camera
        /// </summary>
        public UIWidget CameraDragContainer;

        /// <summary>
        /// Camera bounds container for the virtual camera
        /// </summary>
        public UIWidget CameraBoundsContainer;

        /// <summary>
        /// Template for items on the virtual camera
        /// </summary>
        public GameObject Template;

        /// <summary>
        /// Extra items count
        /// </summary>
        public int ExtraItems;

        /// <summary>
        /// Use additional information block before first item
        /// </summary>
        public bool UseAdditionInfoBlock;

        /// <summary>
        /// The bound contexts, one per row.
        /// </summary>
        private IContextCollection _collectionContexts;

        /// <summary>
        /// Cached row count. Zero makes OnUpdating return at once.
        /// </summary>
        private int _collectionContextsCount;

        /// <summary>
        /// Set to 0 by the collection setter and Reset. It is compared with
        /// _collectionContextsCount to tell whether every row is on screen.
        /// </summary>
        private int _childrenCount;

        /// <summary>
        /// With a top pivot, this is the first shown row. With a bottom pivot, it is the lowest
        /// shown row and grows toward _itemIndexMax as rows are added below.
        /// </summary>
        private int _itemIndexStart;

        /// <summary>
        /// With a top pivot, this is one past the last shown row, which is why bounds checks use
        /// _itemIndexEnd - 1. With a bottom pivot, it is the next free index above the run and
        /// reaches -1 once row 0 is placed.
        /// </summary>
        private int _itemIndexEnd;

        /// <summary>
        /// Last valid row index, or -1 when the collection is empty.
        /// </summary>
        private int _itemIndexMax;

        /// <summary>
        /// Edge of the run of placed rows. ReuseOrAdd grows it when adding above with a top pivot
        /// and lowers it when adding below with a bottom pivot.
        /// </summary>
        private float _itemPositionStart;

        /// <summary>
        /// The opposite edge of the run. It drops as rows are added below with a top pivot and
        /// rises as rows are added above with a bottom pivot.
        /// </summary>
        private float _itemPositionEnd;

        /// <summary>
        /// Top edge of the camera window in list-local y. UpdateViewPositions keeps it exactly one
        /// CameraRect height above _viewPositionEnd.
        /// </summary>
        private float _viewPositionStart;

        private float _viewPositionEnd;

        /// <summary>
        /// The four border fields are written only in CheckCameraForBounds when the whole list
        /// fits. OnUpdating treats the band between each start and end as the zone where the view
        /// edge may rest without a re-layout.
        /// </summary>
        private float _borderTopPositionStart;

        private float _borderTopPositionEnd;

        private float _borderBottomPositionStart;

        private float _borderBottomPositionEnd;

        /// <summary>
        /// Copied from CameraRect in OnCameraRectSizeChanged. It stays 0 until that event fires.
        /// </summary>
        private int _cameraRectHeight;

        /// <summary>
        /// Set by AddOneItemAbove. The next ReuseOrAdd clears it after forcing _itemPositionStart
        /// back to 0, and AddItemsAbove also clears it after a top-pivot add.
        /// </summary>
        private bool _addOneItemAbove;

        private UIWidget _additionInfoBlock;

        /// <summary>
        /// Hidden instances waiting for reuse. ReuseOrAdd takes them from the end, so the last
        /// pooled object is reused first.
        /// </summary>
        private readonly List<GameObject> _pool = new List<GameObject>();
        private readonly ObjectsMap _instancesMap = new ObjectsMap();

        /// <summary>
        /// -1 means no pending selection. Any value above 0 makes both extra-item helpers skip
        /// their work until a camera press resets it.
        /// </summary>
        private int _itemIndexSelected = -1;

        /// <summary>
        /// Event for reaching last index
        /// </summary>
        [HideInInspector]
        public event Action<int> OnLastIndexReached;

        /// <summary>
        /// Event for processing instantiated item
        /// </summary>
        public event OnInitGameObjectDelegate ItemPostInit;

        /// <summary>
        /// Is the pivot is top
        /// </summary>
        public bool ListPivotIsTop
        {
            get { return Pivot == PivotType.Top; }
        }

        /// <summary>
        /// Set and get collection contexts
        /// </summary>
        public IContextCollection CollectionContexts
        {
            set
            {
                // An empty or null collection clears everything through Reset. For a non-empty
                // one, a top pivot keeps its current indices and positions. A bottom pivot
                // restarts from the last row with the camera at the list origin.
                _collectionContexts = value;

                if (_collectionContexts == null || _collectionContexts.Count == 0)
                {
                    _collectionContextsCount = 0;
                    _itemIndexMax = -1;
                    Reset();
                    return;
                }

                _collectionContextsCount = _collectionContexts.Count;
                _itemIndexMax = _collectionContextsCount - 1;

                if (!ListPivotIsTop)
                {
                    // Both indices start at the last row because bottom-pivot layout grows upward
                    // from it. ReuseOrAdd above uses start-- from _itemIndexEnd, so the first row
                    // placed is _itemIndexMax.
                    _itemIndexStart = _itemIndexMax;
                    _itemIndexEnd = _itemIndexMax;
                    _itemPositionStart = 0f;
                    _itemPositionEnd = 0f;
                    _childrenCount = 0;

                    // Every current child is pooled before the restart, so no instance keeps a row
                    // from the previous collection.
                    foreach (var child in GetChildren())
                        MoveToPoolItem(child.gameObject);

                    DragCamera.transform.localPosition = CalculateCameraLocalPosition(0f);

                    // The view edges are recomputed from the moved camera so that the next add
                    // pass measures against the new window.
                    UpdateViewPositions();
                }

                ResetValidated(false, BaseLayout.UpdateType.None);
            }
        }

        /// <summary>
        /// Get or set index of item on which will be scrolled the virtual list
        /// </summary>
        public int ItemIndexSelected
        {
            get
            {
                return _itemIndexSelected;
            }
            set
            {
                _itemIndexSelected = value;
                // CalculateStartIndex may pool everything first. It then makes the selected row
                // the new start index.
                CalculateStartIndex();
            }
        }

        /// <summary>
        /// Get list of all items
        /// </summary>
        /// <returns></returns>
        public IEnumerable<GameObject> GetExistingObjects()
        {
            foreach (var widget in GetChildren())
            {
                // Unity's implicit bool conversion is false for destroyed objects, so destroyed
                // children are skipped.
                if (widget)
                    yield return widget.gameObject;
            }
        }

        protected override void OnStarting()
        {
            base.OnStarting();

            var thisUIWidget = GetComponent<UIWidget>();

            // Aligns this widget's pivot with the list direction, so that position 0 in list space
            // is the top edge or the bottom edge of the layout.
            if (ListPivotIsTop)
                thisUIWidget.pivot = UIWidget.Pivot.Top;
            else
                thisUIWidget.pivot = UIWidget.Pivot.Bottom;

            if (DragCamera == null)
            {
                ThrowError("DragCamera");
                return;
            }
            // The press handler clears the pending selection and the camera bounds.
            DragCamera.OnPress += OnCameraPressHandler;

            if (Template == null)
                ThrowError("Template");

            if (CameraRect == null)
            {
                ThrowError("CameraRect");
                return;
            }
            // The view height depends on this event. Until it fires, _cameraRectHeight is 0.
            CameraRect.OnSizeChanged += OnCameraRectSizeChanged;

            if (CameraDragContainer == null)
                ThrowError("CameraDragContainer");

            if (CameraBoundsContainer == null)
                ThrowError("CameraBoundsContainer");

            // Extra buffered rows are zeroed for a bottom pivot. Every later check that needs
            // ExtraItems > 0 therefore stays inactive in that mode.
            if (!ListPivotIsTop)
                ExtraItems = 0;
        }

        protected override void OnUpdating()
        {
            if (_collectionContextsCount == 0)
                return;

            // Each edge test compares whole units through int casts, or accepts a small gap:
            // PaddingTop or Gap.y at the top, Gap.y or PaddingBottom at the bottom. For example,
            // with both top borders at 0, a view start of 3.5 and PaddingTop 5, (int)3.5 <= 0
            // fails, but |0 - 3.5| < 5 passes. Since 3 >= 0 also holds, the top edge counts as
            // inside its band.
            UpdateViewPositions();

            var borderTop = ((int)_viewPositionStart <= (int)_borderTopPositionStart || Math.Abs(_borderTopPositionStart - _viewPositionStart) < PaddingTop)
                                && ((int)_viewPositionStart >= (int)_borderTopPositionEnd || Math.Abs(_viewPositionStart - _borderTopPositionEnd) < Gap.y);

            var isBorderBottom = ((int)_viewPositionEnd <= (int)_borderBottomPositionStart || Math.Abs(_borderBottomPositionStart - _viewPositionEnd) < Gap.y)
                                    && ((int)_viewPositionEnd >= (int)_borderBottomPositionEnd || Math.Abs(_viewPositionEnd - _borderBottomPositionEnd) < PaddingBottom);

            // ResetValidated is called as soon as either view edge leaves its band.
            if (!borderTop || !isBorderBottom)
                ResetValidated(false, BaseLayout.UpdateType.None);
        }

        protected override bool RecursiveValidate { get { return true; } }

        /// <summary>
        /// Places one bound row at the given layout position. It returns false when the widget is
        /// not registered, when its context no longer matches the row (the row is rebound instead,
        /// so the caller must place it again), or when a bottom-pivot row has fallen below the view
        /// and was pooled.
        /// </summary>
        private bool SetItemPosition(UIWidget widget, ref float position, int index, bool isFirst)
        {
            ItemData data;
            if (!_instancesMap.TryGetValue(widget.gameObject, out data))
                return false;

            if (!ReferenceEquals(data.Idc.Context, _collectionContexts[index]))
            {
                SetItemContext(widget.gameObject, index);
                return false;
            }

            if (!ListPivotIsTop)
            {
                // The stored height is the old height plus Gap.y, so this value is the old height
                // minus the current one. For example, a stored 60 with a gap of 10 and a current
                // height of 40 gives 10. For the first row, the run start and the position then
                // both rise by 10.
                var itemHeight = data.Height - Gap.y - widget.height;
                var offsetPosition = position - widget.height;

                if (isFirst)
                    offsetPosition -= PaddingBottom;

                if (isFirst && Math.Abs(itemHeight) > 0.0001f && Math.Abs(offsetPosition) > 0.0001f)
                {
                    _itemPositionStart += itemHeight;
                    position += itemHeight;
                }

                // While not every row is shown, a bottom-pivot row whose position is already below
                // the view bottom is pooled. The run start moves up to that slot and the start
                // index steps back one row.
                if (ChildrenCount != _collectionContextsCount && position < _viewPositionEnd)
                {
                    _itemPositionStart = position + Gap.y - PaddingBottom;
                    MoveToPoolItem(widget.gameObject);
                    _itemIndexStart--;
                    return false;
                }
            }

            var pivot = NGUIMath.GetPivotOffset(widget.pivot);
            var size = widget.localSize;

            float itemPosition;
            // NGUI pivot offsets run from 0 at the bottom to 1 at the top. A 40-high widget with a
            // centre pivot (0.5) at position -100 gets y -80 with a top pivot, and -100 - 40 * 0.5
            // = -120 with a bottom pivot.
            if (ListPivotIsTop)
                itemPosition = size.y * pivot.y + position;
            else
                itemPosition = position - size.y * (1f - pivot.y);

            Vector3 localPosition;
            var transformLocalPosition = widget.transform.localPosition;

            localPosition = new Vector3(transformLocalPosition.x, itemPosition);

            widget.transform.localPosition = localPosition;
            // Height is stored with the gap so that the next call can detect a size change through
            // the difference computed above.
            data.Height = widget.height + Gap.y;
            data.Position = new Vector3(widget.transform.localPosition.x, position, widget.transform.localPosition.z);

            return true;
        }

        /// <summary>
        /// Process item initialization
        /// </summary>
        /// <param name="obj">Item object for processing</param>
        protected void ProcessCreatedItem(GameObject obj)
        {
            // AddItem calls this for each new instance before the instance receives its context.
            if (ItemPostInit != null)
                ItemPostInit(obj);
        }

        /// <summary>
        /// Pools rows that lie wholly beyond the view top, keeping the ExtraItems rows nearest the
        /// view. It returns false at once when every row is shown.
        /// </summary>
        private bool DeleteItemsAbove()
        {
            var counter = 0;

            if (_childrenCount == _collectionContextsCount)
                return false;

            List<ItemData> hiddenList;
            if (ListPivotIsTop)
                CalculateExtraItemsAbove(_itemIndexStart, _itemPositionStart, out hiddenList);
            else
                CalculateExtraItemsAbove(_itemIndexEnd + 1, _itemPositionEnd, out hiddenList);

            // Nothing is trimmed until at least twice ExtraItems rows are hidden. For example,
            // with ExtraItems 2 and 5 hidden rows, 5 >= 4 passes. The last two entries, nearest
            // the view, are kept and the three farthest are pooled, which advances the start index
            // by 3.
            if (hiddenList.Count < 2 * ExtraItems)
                return counter > 0;

            var hiddenListCount = hiddenList.Count - 1;
            var extraItemCount = ExtraItems;

            // hiddenList runs from the farthest row toward the view. Walking it backwards skips
            // the nearest ExtraItems entries first.
            for (var i = hiddenListCount; i >= 0; i--)
            {
                if (extraItemCount > 0)
                {
                    extraItemCount--;
                    continue;
                }
                var instance = hiddenList[i].Widget.gameObject;
                MoveToPoolItem(instance);

                if (ListPivotIsTop)
                {
                    _itemIndexStart++;
                    _itemPositionStart -= hiddenList[i].Height;
                }
                else
                {
                    _itemIndexEnd++;
                    _itemPositionEnd -= hiddenList[i].Height;
                }

                counter++;
            }

            return counter > 0;
        }

        private bool AddItemsAbove()
        {
            var counter = 0;

            // With a top pivot, nothing can be added above row 0.
            if (ListPivotIsTop && _itemIndexStart <= 0)
                return false;

            // One row is added per pass while the run's upper edge still lies below the view top.
            // The loop stops early when ReuseOrAdd finds no context.
            while ((ListPivotIsTop && _itemPositionStart < _viewPositionStart) ||
                (!ListPivotIsTop && _itemPositionEnd < _viewPositionStart))
            {                
                var added = ListPivotIsTop ? ReuseOrAdd(1, ref _itemIndexStart, true) : ReuseOrAdd(1, ref _itemIndexEnd, true);

                if (!added)
                    break;

                counter++;

                if (ListPivotIsTop && _addOneItemAbove)
                    _addOneItemAbove = false;
            }

            // && binds tighter than ||, so this reads: top pivot, or (rows remain at or below
            // _itemIndexEnd and ExtraItems > 0).
            if (ListPivotIsTop || _itemIndexMax >= _itemIndexEnd && ExtraItems > 0)
                AddExtraItemsAbove(ref counter);

            return counter > 0;
        }

        /// <summary>
        /// Adds a buffer of up to ExtraItems rows above the view, but only when no placed row is
        /// already fully above the view top and some children exist. The counter grows by the
        /// requested count, not by the number of rows actually placed.
        /// </summary>
        private void AddExtraItemsAbove(ref int counter)
        {
            if (_itemIndexSelected > 0)
                return;

            List<ItemData> hiddenList;
            if (ListPivotIsTop)
                CalculateExtraItemsAbove(_itemIndexStart, _itemPositionStart, out hiddenList);
            else
                CalculateExtraItemsAbove(_itemIndexEnd + 1, _itemPositionEnd, out hiddenList);

            if (hiddenList.Count > 0 || ChildrenCount == 0 || ExtraItems <= 0)
                return;
            
            var indexCount = ExtraItems;
            // The buffer is clamped to the rows still available. For example, with a top pivot,
            // _itemIndexStart 1 and ExtraItems 3, only row 0 can be added, so indexCount becomes
            // 1.
            var countItemView = ListPivotIsTop ? _itemIndexStart : _itemIndexMax - _itemIndexEnd;

            if (countItemView < ExtraItems)
            {
                indexCount = countItemView;
            }

            if (ListPivotIsTop)
                ReuseOrAdd(indexCount, ref _itemIndexStart, true);
            else
                ReuseOrAdd(indexCount, ref _itemIndexEnd, true);

            counter += indexCount;
        }

        /// <summary>
        /// Sets the flag before the add, so that ReuseOrAdd resets _itemPositionStart to 0 once the
        /// row is placed.
        /// </summary>
        private void AddOneItemAbove()
        {
            _addOneItemAbove = true;

            if (ListPivotIsTop)
                ReuseOrAdd(1, ref _itemIndexStart, true);
            else
            ReuseOrAdd(1, ref _itemIndexEnd, true);
        }

        private bool AddItemsBelow()
        {
            var counter = 0;

            // With a top pivot, rows are added while the run's lower edge is still at or above the
            // view bottom and index _itemIndexEnd exists. With a bottom pivot, rows are added
            // while the run's lower edge minus one gap sits above the view bottom and the start
            // index is below the last row.
            while ((ListPivotIsTop && _itemPositionEnd >= _viewPositionEnd && _itemIndexMax >= _itemIndexEnd) ||
                (!ListPivotIsTop && _itemPositionStart - Gap.y > _viewPositionEnd && _itemIndexStart < _itemIndexMax))
            {
                var added = ListPivotIsTop ? ReuseOrAdd(1, ref _itemIndexEnd, false) : ReuseOrAdd(1, ref _itemIndexStart, false);

                if (!added)
                    break;

                counter++;
            }

            if (ExtraItems > 0)
            {
                if (ListPivotIsTop && _itemIndexMax >= _itemIndexEnd || !ListPivotIsTop && _itemIndexStart > 0)
                    AddExtraItemsBelow(ref counter);
            }

            return counter > 0;
        }

        /// <summary>
        /// Counts placed rows at the low end of the run that lie wholly past the view bottom,
        /// walking indices downward from the edge row. Only when there are none does it add up to
        /// ExtraItems further rows.
        /// </summary>
        private void AddExtraItemsBelow(ref int counter)
        {
            if (_itemIndexSelected > 0 || (!ListPivotIsTop && _itemIndexStart == _itemIndexMax))
                return;

            ItemData data;
            var index = ListPivotIsTop ? _itemIndexEnd - 1 : _itemIndexStart;
            var position = ListPivotIsTop ? _itemPositionEnd : _itemPositionStart;
            var hiddenListCount = 0;
            float itemHeight;

            while (_instancesMap.TryGetValue(index, out data))
            {
                itemHeight = data.Height;
                if (ListPivotIsTop)
                {
                    if (position + itemHeight >= _viewPositionEnd)
                        break;
                }
                else
                {
                    if (position <= _viewPositionEnd)
                        break;
                }

                hiddenListCount++;
                if (ListPivotIsTop)
                    position += itemHeight;
                else
                    position -= itemHeight;

                index--;
            }

            if (hiddenListCount > 0 || ChildrenCount == 0 || ExtraItems <= 0)
                return;
            var indexCount = ExtraItems;
            // With a top pivot, this is the count of rows not yet shown. For example, with
            // _itemIndexMax 9 and _itemIndexEnd 8, rows 8 and 9 remain, so ExtraItems 3 is clamped
            // to 2.
            var countItemView = ListPivotIsTop ? _itemIndexMax - _itemIndexEnd + 1 : _itemIndexMax - _itemIndexEnd;
            if (countItemView < ExtraItems)
            {
                indexCount = countItemView;
            }

            if (ListPivotIsTop)
                ReuseOrAdd(indexCount, ref _itemIndexEnd, false);
            else
                ReuseOrAdd(indexCount, ref _itemIndexStart, false);

            counter += indexCount;
        }

        /// <summary>
        /// Unregistered objects are ignored. Registered ones are hidden either by zero alpha or by
        /// deactivation, and stay in both maps with Index set to -1.
        /// </summary>
        private void MoveToPoolItem(GameObject go)
        {
            ItemData data;
            if (!_instancesMap.TryGetValue(go, out data))
                return;

            if (ConsiderWidgetsAlpha)
                go.GetComponent<UIWidget>().alpha = 0;

            if (!ConsiderWidgetsAlpha)
                go.SetActive(false);

            go.name = "pool";

            // This check runs before Index is overwritten. Pooling row 0 also hides the additional
            // info block.
            if (AdditionBlocInfoExist() && data.Index == 0)
                _additionInfoBlock.gameObject.SetActive(false);

            data.Index = -1;
            data.Position = Vector3.zero;
            _pool.Add(go);
        }

        /// <summary>
        /// Reset positions and clear collections
        /// </summary>
        public void Reset()
        {
            // Pooled instances are kept for reuse. Only the counters, the positions and the camera
            // are returned to their origin.
            _itemIndexStart = 0;
            _itemIndexEnd = 0;
            _itemPositionStart = 0;
            _itemPositionEnd = 0;
            _viewPositionStart = 0;
            _viewPositionEnd = 0;
            _childrenCount = 0;

            foreach (var child in GetChildren())
                MoveToPoolItem(child.gameObject);

            if (DragCamera != null)
            {
                DragCamera.transform.localPosition = CalculateCameraLocalPosition(0f);
            }
        }

        /// <summary>
        /// Reuses pooled items when scrolling back or adds new items without excess instantiating
        /// </summary>
        /// <param name="count">Total of hidden or new items</param>
        /// <param name="index">Index of first item (by reference)</param>
        /// <param name="top">Top or bottom items</param>
        /// <returns>False if there is no context for the next item, otherwise true</returns>
        private bool ReuseOrAdd(int count, ref int index, bool top)
        {
            float gap = 0;
            var start = index;
            while (count > 0 && _pool.Count > 0)
            {
                int itemIndex;
                if (ListPivotIsTop)
                {
                    if (top)
                        itemIndex = --start;
                    else
                        itemIndex = start++;
                }
                else
                {
                    if (top)
                        itemIndex = start--;
                    else
                        itemIndex = ++start;
                }

                // A missing context ends the call with false, before the run edge is moved by the
                // heights already added.
                if (_collectionContexts[itemIndex] == null)
                {
                    return false;
                }

                ItemData pData;
                // A row counts as already shown when its indexed record is live (Index > -1),
                // active, and still bound to the same context. Such rows are skipped without using
                // up count, so the walk continues past them.
                var isAlreadyShown = _instancesMap.TryGetValue(itemIndex, out pData) && pData.Index > -1
                                     && pData.Widget.gameObject.activeSelf
                                     && (_collectionContexts != null
                                         && ReferenceEquals(pData.Idc.Context, _collectionContexts[itemIndex]));
                if (isAlreadyShown)
                    continue;


                int last = _pool.Count - 1;
                var instance = _pool[last];
                _pool.RemoveAt(last);

                if (!ConsiderWidgetsAlpha)
                    instance.SetActive(true);

                if (ConsiderWidgetsAlpha)
                    instance.GetComponent<UIWidget>().alpha = 1;

                // The caller's index field follows only the rows actually placed.
                index = start;
                gap += SetItemContext(instance, itemIndex).Height;
                count--;
            }

            while (count > 0)
            {
                int itemIndex;
                if (ListPivotIsTop)
                {
                    if (top)
                        itemIndex = --start;
                    else
                        itemIndex = start++;
                }
                else
                {
                    if (top)
                        itemIndex = start--;
                    else
                        itemIndex = ++start;
                }

                if (_collectionContexts != null && _collectionContexts[itemIndex] == null)
                {
                    return false;
                }


                ItemData pData;
                var isAlreadyShown = _instancesMap.TryGetValue(itemIndex, out pData) && pData.Index > -1
                                     && pData.Widget.gameObject.activeSelf
                                     && (_collectionContexts != null
                                         && ReferenceEquals(pData.Idc.Context, _collectionContexts[itemIndex]));
                if (isAlreadyShown)
                    continue;

                index = start;
                gap += AddItem(itemIndex).Height;
                count--;
            }

            // The summed heights move the matching run edge. For example, with a top pivot, adding
            // rows 4 and 5 below (heights 50 and 30, gap included) from _itemIndexEnd 4 leaves
            // _itemIndexEnd at 6 and lowers _itemPositionEnd by 80.
            if (top)
            {
                if (ListPivotIsTop)
                    _itemPositionStart += gap;
                else
                    _itemPositionEnd += gap;
            }
            else
            {
                if (ListPivotIsTop)
                    _itemPositionEnd -= gap;
                else
                    _itemPositionStart -= gap;
            }

            // Set by AddOneItemAbove. The run start is pinned to 0 after that single add, whatever
            // the pivot.
            if (_addOneItemAbove)
            {
                _itemPositionStart = 0f;
                _addOneItemAbove = false;
            }

            return true;
        }

        /// <summary>
        /// Reset the item context for the first available member of the poll
        /// </summary>
        /// <param name="go">Item game object</param>
        /// <param name="index">Item index</param>
        /// <returns>Item data</returns>
        private ItemData SetItemContext(GameObject go, int index)
        {
            var context = _collectionContexts[index];

            if (context == null)
                throw new InvalidOperationException("There are no context data to item index = " + index);

            ItemData itemData;
            if (!_instancesMap.TryGetValue(go, out itemData))
            {
                itemData = new ItemData
                {
                    Widget = go.GetComponent<UIWidget>(),
                    Idc = go.GetComponent<ItemDataContext>(),
                };
            }

            if (UseAdditionInfoBlock && _additionInfoBlock != null && index == 0)
                _additionInfoBlock.gameObject.SetActive(true);

            itemData.Index = index;
            go.name = index.ToString(CultureInfo.InvariantCulture);
            itemData.Idc.SetContext(context, true);
            // The height is read after SetContext has been called on the new context.
            itemData.Height = itemData.Widget.height + Gap.y;

            _instancesMap[go] = itemData;
            _instancesMap[index] = itemData;

            return itemData;
        }

        /// <summary>
        /// Orders widgets by row index, ascending for a top pivot and descending for a bottom
        /// pivot. Unregistered widgets sort as -1. For example, indices 3 and 5 compare as -1 with
        /// a top pivot and as 1 with a bottom pivot.
        /// </summary>
        protected override int SortWidgets(UIWidget w1, UIWidget w2)
        {
            var index1 = -1;
            var index2 = -1;
            ItemData data;

            if (_instancesMap.TryGetValue(w1.gameObject, out data))
                index1 = data.Index;
            if (_instancesMap.TryGetValue(w2.gameObject, out data))
                index2 = data.Index;

            return ListPivotIsTop ? index1.CompareTo(index2) : index2.CompareTo(index1);
        }

        /// <summary>
        /// The instantiation callback captures the ItemDataContext into idc. The lines after it
        /// dereference idc, so the callback must have run by the time AddChildWithInit returns.
        /// </summary>
        private ItemData AddItem(int index)
        {
            ItemDataContext idc = null;

            GameObjectInstantiateExtension.AddChildWithInit(gameObject, Template, go =>
                            {
                                idc = go.GetOrAddComponent<ItemDataContext>();
                                idc.ForceBindingsUpdate = true;
                            }, true);

            ProcessCreatedItem(idc.gameObject);

            idc.gameObject.GetComponent<UIWidget>().OnSizeChanged += OnItemSizeChanged;

            return SetItemContext(idc.gameObject, index);
        }

        /// <summary>
        /// Converts the camera's world position into list space and shifts it by half the
        /// CameraRect height to get the edge on the pivot side. For example, with a top pivot, a
        /// camera centre at y -200 and a rect 400 high, the view start is 0 and the end is -400.
        /// With a bottom pivot and a centre at 200, the start is 400 and the end is 0.
        /// </summary>
        private void UpdateViewPositions()
        {
            var worldToLocal = transform.worldToLocalMatrix;

            if (DragCamera == null)
            {
                ThrowError("DragCamera");
                return;
            }

            var newPositionInListSpace = worldToLocal.MultiplyPoint3x4(DragCamera.transform.position);
            var newPosition = newPositionInListSpace.y;

            if (ListPivotIsTop)
                newPosition += CameraRect.height / 2f;
            else
                newPosition -= CameraRect.height / 2f;

            var newEndPosition = newPosition - CameraRect.height;            

            if (CameraDragContainer != null)
                CameraDragContainer.transform.localPosition = new Vector3(0f, newPosition);

            if (ListPivotIsTop)
            {
                _viewPositionStart = newPosition;
                _viewPositionEnd = newEndPosition;
            }
            else
            {
                _viewPositionStart = newPosition + CameraRect.height;
                _viewPositionEnd = newPosition;
            }

        }

        /// <summary>
        /// Starting at index and walking upward through indices, subtracts each row's height from
        /// position and collects rows whose lower edge is still above the view top. For example,
        /// starting at 100 with two 60-high rows and a view top of 0: the first row ends at 40 and
        /// is collected, while the second ends at -20 and stops the walk.
        /// </summary>
        private void CalculateExtraItemsAbove(int index, float position, out List<ItemData> list)
        {
            list = new List<ItemData>();
            ItemData pData;

            while (_instancesMap.TryGetValue(index, out pData))
            {
                var itemHeight = pData.Height;
                var tempHPosition = position - itemHeight;

                if (tempHPosition <= _viewPositionStart)
                    break;

                list.Add(pData);
                position -= itemHeight;
                index++;
            }
        }

        /// <summary>
        /// The inverse of UpdateViewPositions. It maps a list-space y into the camera parent's
        /// space and offsets it by half the rect, so that the view edge on the pivot side lands on
        /// itemPosition. x and z are 0.
        /// </summary>
        private Vector3 CalculateCameraLocalPosition(float itemPosition)
        {
            var localToWorld = transform.localToWorldMatrix;
            var position = localToWorld.MultiplyPoint3x4(new Vector3(0f, itemPosition, 0f));
            var basePosition = DragCamera.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(position);
            float newHPosition;

            newHPosition = basePosition.y;
            if (ListPivotIsTop)
                newHPosition -= CameraRect.height / 2f;
            else
                newHPosition += CameraRect.height / 2f;

            return new Vector3(0f, newHPosition);
        }

        /// <summary>
        /// Clears the bounds first, then handles three cases. In the first, every row is shown and
        /// the run is shorter than the camera rect, so the borders are pinned to the view. In the
        /// second, row 0 is shown and the view top has passed it. In the third, the last row is
        /// shown and the view bottom has passed it.
        /// </summary>
        private void CheckCameraForBounds()
        {
            DragCamera.rootForBounds = null;
            var result = false;
            var sumHeight = Math.Abs(_itemPositionEnd - _itemPositionStart);

            if (sumHeight < _cameraRectHeight && _childrenCount == _collectionContextsCount)
            {
                if (ListPivotIsTop)
                    _borderBottomPositionEnd = _viewPositionEnd;
                else
                    _borderTopPositionStart = _viewPositionStart;

                if (ListPivotIsTop)
                    _borderBottomPositionStart = _borderBottomPositionEnd;
                else
                    _borderTopPositionEnd = _borderTopPositionStart;

                // A short list that has drifted above 0 is snapped back to its first row and
                // repositioned.
                if (_itemPositionStart > 0f)
                {
                    _itemIndexStart = ListPivotIsTop ? 0 : _itemIndexMax;
                    _itemPositionStart = 0f;
                    RepositionChildren();
                    return;
                }

                // A short list with a row still available above gets one more row instead of new
                // bounds.
                if (ListPivotIsTop && _itemIndexStart > 0 && _collectionContexts[_itemIndexStart - 1] != null)
                {
                    AddOneItemAbove();
                    return;
                }

                if (ListPivotIsTop && _viewPositionStart > _itemPositionStart
                    || _viewPositionEnd < -_cameraRectHeight || (!ListPivotIsTop && _viewPositionEnd < _itemPositionStart)
                    || _viewPositionStart > _cameraRectHeight)
                    SetDragCameraBounds(ListPivotIsTop ? UIWidget.Pivot.Top : UIWidget.Pivot.Bottom, _cameraRectHeight);

                return;
            }

            ItemData pData;
            if (_instancesMap.TryGetValue(0, out pData))
            {
                int pHeight;
                if ((ListPivotIsTop && _itemIndexStart == 0) || (!ListPivotIsTop && _itemIndexEnd < 0))
                {
                    if (ListPivotIsTop)
                        pHeight = (int)(pData.Position.y + pData.Height - Gap.y);
                    else
                        pHeight = (int)(pData.Position.y + PaddingTop);

                    if (ListPivotIsTop && AdditionBlocInfoExist())
                        pHeight += _additionInfoBlock.height;

                    // Once the view top has scrolled past row 0's upper edge (including the info
                    // block when it is active), the bounds are anchored at the bottom. For
                    // example, with a rect 400 high, pHeight 100 and PaddingTop 10, the height is
                    // |-400 - 100| + 10 = 510.
                    if (_viewPositionStart > pHeight)
                    {
                        var height = Math.Abs(-_cameraRectHeight - pHeight) + (int)PaddingTop;
                        SetDragCameraBounds(UIWidget.Pivot.Bottom, ListPivotIsTop ? height : pHeight);
                    }
                }
            }


            if (_instancesMap.TryGetValue(_itemIndexMax, out pData))
            {
                if (ListPivotIsTop && _itemIndexEnd - 1 == _itemIndexMax || !ListPivotIsTop && _itemIndexStart == _itemIndexMax)
                {
                    var itemHeight = pData.Position.y - pData.Height + Gap.y;
                    var viewEndPosition = ListPivotIsTop ? pData.Position.y : itemHeight;
                    if (_viewPositionEnd < viewEndPosition)
                    {
                        // The event fires only with a top pivot, and only while the view bottom
                        // has moved past the last row.
                        if (ListPivotIsTop && OnLastIndexReached != null)
                            OnLastIndexReached(_itemIndexMax);

                        int height;
                        if (ListPivotIsTop)
                            height = (int)(Math.Abs(pData.Position.y) + PaddingBottom);
                        else
                            height = (int)(itemHeight + CameraRect.height - PaddingBottom);

                        // If the list is shorter than the rect and a row exists above, that row is
                        // added instead of setting bounds.
                        if (ListPivotIsTop && height < _cameraRectHeight
                            && _itemIndexStart - 1 >= 0)
                        {
                            AddOneItemAbove();
                            return;
                        }

                        // The new height is compared before SetDragCameraBounds resizes the
                        // container. The camera is constrained only when the height actually
                        // changed.
                        result = !CameraBoundsContainer.height.Equals(height);
                        SetDragCameraBounds(UIWidget.Pivot.Top, height);
                    }

                    if (!result)
                        return;

                    DragCamera.ConstrainToBounds(true);
                }
            }
        }

        /// <summary>
        /// Sizes the bounds container and anchors it either at -_cameraRectHeight (bottom pivot) or
        /// at 0. It then makes the container the camera's bounds root.
        /// </summary>
        private void SetDragCameraBounds(UIWidget.Pivot pPivot, int pHeight)
        {
            CameraBoundsContainer.pivot = pPivot;
            CameraBoundsContainer.SetDimensions(CameraBoundsContainer.width, pHeight);
            if (pPivot == UIWidget.Pivot.Bottom)
            {
                CameraBoundsContainer.transform.localPosition = new Vector3(CameraBoundsContainer.transform.localPosition.x, -_cameraRectHeight);
            }
            else
            {
                CameraBoundsContainer.transform.localPosition = new Vector3(CameraBoundsContainer.transform.localPosition.x, 0f);
            }
            DragCamera.rootForBounds = CameraBoundsContainer.transform;
        }

        /// <summary>
        /// Calculate start index on changed the selected item index
        /// </summary>
        private void CalculateStartIndex()
        {
            // Existing rows are pooled only when something is laid out. The start index then jumps
            // to the selection, which may be -1.
            if (_itemIndexStart >= 0 && _itemIndexEnd > 0 && _childrenCount > 0)
                Reset();            

            _itemIndexStart = _itemIndexSelected;
        }

        private bool AdditionBlocInfoExist()
        {
            // The block counts only while it is enabled, assigned and active.
            return UseAdditionInfoBlock && _additionInfoBlock != null && _additionInfoBlock.gameObject.activeSelf;
        }

        private void ThrowError(string pName)
        {
            // Every call throws. The returns placed after calls to this method are never reached.
            throw new NullReferenceException(string.Format("VirtualLayoutOnCameraController. {0} is missing.", pName));
        }

        private void OnCameraRectSizeChanged()
        {
            if (CameraDragContainer == null)
            {
                ThrowError("CameraDragContainer");
                return;
            }
            // Caches the rect height that the bounds logic reads, matches the drag container to
            // it, and recomputes the view edges.
            _cameraRectHeight = CameraRect.height;
            CameraDragContainer.height = _cameraRectHeight;
            UpdateViewPositions();
        }

        private void OnCameraPressHandler(bool isPress)
        {
            if (!isPress)
                return;

            // After a press, the extra-item helpers work again and the camera has no bounds root
            // until SetDragCameraBounds runs.
            _itemIndexSelected = -1;
            DragCamera.rootForBounds = null;
        }

        private void OnItemSizeChanged()
        {
        }

        public void MoveUp()
        {
            // Lowers the camera's local y by 50 units. x is kept and z becomes 0.
            var result = DragCamera.transform.localPosition.y - 50;
            DragCamera.transform.localPosition = new Vector3(DragCamera.transform.localPosition.x, result);
        }

        public void MoveDown()
        {
            // Raises the camera's local y by 50 units. x is kept and z becomes 0.
            var result = DragCamera.transform.localPosition.y + 50;
            DragCamera.transform.localPosition = new Vector3(DragCamera.transform.localPosition.x, result);
        }
    }
}
