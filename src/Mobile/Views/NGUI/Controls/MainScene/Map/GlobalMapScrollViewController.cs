/*
 * Drives a scrolling, tiled world map seen through a draggable camera. It turns the camera's view
 * bounds into a pixel rectangle, then into map-cell and tile-grid rectangles, and keeps pooled
 * tile views and emptiness views filling those rectangles. Camera events drive the flow: a drag
 * starts a once-per-second coroutine and per-frame position tracking in Update, and a move finish
 * or drag finish recomputes the map rectangle, raising MapRectChanged when forced. Positions past
 * ForceUpdateBlockX/Y are folded into virtual block counters so local coordinates stay small, and
 * public positions add those blocks back. Hidden views are parked in caches and reused before new
 * objects are instantiated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Cameras;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using UnityEngine;
using Random = System.Random;


namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map
{
    public class GlobalMapScrollViewController : MonoBehaviour, ICameraZoomListener, IGlobalMapScrollViewController
    {
        /// <summary>
        /// Chooses which GlobalMapUtils size CellSize returns; Towers also turns on the
        /// zoom-dependent padding in ZoomAdditionalRectSpace.
        /// </summary>
        public enum CellSizeType
        {
            Normal,
            Towers
        }

        /// <summary>
        /// Delay for the second, full UpdateMap that OnEnable schedules after its first update,
        /// which skips the map rect.
        /// </summary>
        private const float DelayTime = 0.1f;

        /// <summary>
        /// Raised only by RefreshMapRect when called with force true: from UpdateMap with its
        /// default argument, on drag finish, and on move finish when the view drifted past the
        /// padding.
        /// </summary>
        public event Action MapRectChanged;
        /// <summary>
        /// Raised from RefreshPosition during a drag, only when the cell under the view centre
        /// changes.
        /// </summary>
        public event Action PositionChanged;
        /// <summary>
        /// Raised at the end of ForceUpdateMap, after a position was folded into virtual blocks and
        /// the map was rebuilt.
        /// </summary>
        public event Action VirtualPositionChanged;
        public event Action DragStarted;
        public event Action DragFinished;

        public DragCamera ViewCamera;
        public UIWidget Container;
        public GameObject Template;
        public GameObject EmptinessTemplate;
        public ICameraZoom CameraZoom;
        public UIWidget ViewBounds;
        public Vector2 TileSize;
        /// <summary>
        /// Fraction of the visible width and height added on each side of _currentRect; with 0.5
        /// and a view 10 cells wide, 5 cells are added left and right, giving 20.
        /// </summary>
        public Vector2 AdditionalRectSpace = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Extra tile rows and columns added on every side of the tile rectangle in RefreshMap.
        /// </summary>
        public int AdditionalTileCount = 1;
        /// <summary>
        /// Both menu heights are taken off the view rectangle in GetViewRect; the top one also
        /// moves its lower edge up.
        /// </summary>
        public int TopMenusHeight;
        public int BottomMenusHeight;
        /// <summary>
        /// A value of -1 turns folding off on that axis; otherwise coordinates whose magnitude is
        /// above it are reduced modulo it in SetMapPosition.
        /// </summary>
        public int ForceUpdateBlockX = -1;
        public int ForceUpdateBlockY = -1;
        public CellSizeType CellType;
        /// <summary>
        /// Subtracted in GetViewPosition and added in the MapPosToScrollViewPos methods, so view
        /// positions and map positions use the same origin.
        /// </summary>
        public Vector2 CustomScrollOfffset;

        [HideInInspector]
        public List<Sprite> TileSprites;

        /// <summary>
        /// Active tiles; a tile hidden by ClearOutside or a forced FillTileRect moves to _cache and
        /// is taken back out by GetFreeFromCache.
        /// </summary>
        private readonly List<GlobalMapTileView> _showingObjects = new List<GlobalMapTileView>();
        private readonly List<GlobalMapTileView> _cache = new List<GlobalMapTileView>();

        /// <summary>
        /// Same active/cached split for emptiness views, keyed by emptiness id instead of tile
        /// index.
        /// </summary>
        private readonly List<GlobalMapEmptySpaceView> _showingEmpties = new List<GlobalMapEmptySpaceView>();
        private readonly List<GlobalMapEmptySpaceView> _emptiesCache = new List<GlobalMapEmptySpaceView>();

        /// <summary>
        /// Visible rect captured at the last drag finish; ScrollViewOnMoveFinished measures drift
        /// against it.
        /// </summary>
        private MapRectStruct _lastOnDragFinishPos;

        /// <summary>
        /// Local map position without the virtual block offsets; CurrentPosition adds them.
        /// </summary>
        private MapPosStruct _currentPos;

        /// <summary>
        /// Padded cell rect from the instance FillRect, which includes the virtual block offsets.
        /// </summary>
        private MapRectStruct _currentRect;
        /// <summary>
        /// Tile-grid rect built from TileSize without virtual offsets and padded by
        /// AdditionalTileCount.
        /// </summary>
        private MapRectStruct _currentTileRect;
        /// <summary>
        /// Unpadded cell rect of the view, including the virtual block offsets.
        /// </summary>
        private MapRectStruct _visibleRect;

        /// <summary>
        /// Set when UpdateMap runs while the camera is inactive, so OnViewEnabled can replay it.
        /// </summary>
        private bool _waitViewEnabled;

        /// <summary>
        /// Lazily cached camera transform, filled on first use of ViewTransform.
        /// </summary>
        private Transform _viewTransform;

        public MapRectStruct CurrentRect
        {
            get { return _currentRect; }
        }

        public MapRectStruct VisibleRect
        {
            get { return _visibleRect; }
        }

        public float CurrentScale { get; private set; }
        public float MaxScale { get; private set; }

        /// <summary>
        /// Number of whole ForceUpdateBlockX blocks folded out of the X coordinate; SetMapPosition
        /// adds to it, so callers reset it before a fresh absolute position.
        /// </summary>
        [SerializeField]
        protected int VirtualCoordX { get; private set; }

        [SerializeField]
        protected int VirtualCoordY { get; private set; }

        public int VirtualCoordBlockX
        {
            // With VirtualCoordX 2 and ForceUpdateBlockX 100 this gives 200; with folding off it
            // is 0 whatever the counter holds.
            get { return ForceUpdateBlockX == -1 ? 0 : VirtualCoordX * ForceUpdateBlockX; }
        }

        public int VirtualCoordBlockY
        {
            get { return ForceUpdateBlockY == -1 ? 0 : VirtualCoordY * ForceUpdateBlockY; }
        }

        public MapPosStruct CurrentPosition
        {
            get
            {
                // Example: local X 50 plus block offset 200 reports X 250.
                return new MapPosStruct(_currentPos.X + VirtualCoordBlockX, _currentPos.Y + VirtualCoordBlockY);
            }
            set
            {
                // Skipping equal positions avoids a redundant camera stop and map rebuild.
                if (CurrentPosition.Equals(value))
                {
                    return;
                }

                // Counters are cleared so the new absolute value is folded from zero, not added to
                // old blocks. With block 100, X 250 gives counter 2 and local 50; X -250 gives
                // counter -2 and local -50, because C# division and remainder truncate toward
                // zero. X exactly 100 is not folded, since the test is strictly greater.
                VirtualCoordX = 0;
                VirtualCoordY = 0;
                var wasVirtualPosition = SetMapPosition(value);

                // When folding happened, ForceUpdateMap has already run UpdateMap, so it runs here
                // only otherwise, and only while the object is active.
                if (!wasVirtualPosition && gameObject.activeSelf && gameObject.activeInHierarchy)
                {
                    UpdateMap();
                }
            }
        }

        public int CellSize
        {
            get { return CellType == CellSizeType.Normal ? GlobalMapUtils.CellSize : GlobalMapUtils.MapTowerCellSize; }
        }

        private float ZoomAdditionalRectSpace
        {
            get
            {
                // For Towers, the gap between current and maximum zoom widens the padding: scale 1
                // with max 3 adds 2 to each padding factor.
                return CellType == CellSizeType.Towers ? Math.Abs(CurrentScale - MaxScale) : 0;
            }
        }

        private Transform ViewTransform
        {
            // The ?? assignment reads ViewCamera.transform once and reuses it afterwards.
            get { return _viewTransform ?? (_viewTransform = ViewCamera.transform); }
        }

        public bool IsViewDragMove { get; private set; }

        public IDraggableCamera View
        {
            get { return ViewCamera; }
        }

        protected void Awake()
        {
            // Fails at startup instead of on the first tile placement, since every tile needs a
            // sprite.
            if (TileSprites == null || TileSprites.Count == 0)
            {
                throw new InvalidOperationException("Tile Textures list not inited");
            }
        }

        protected void OnEnable()
        {
            // The camera is activated first so UpdateMap below does not take its deferred path.
            ViewCamera.gameObject.SetActive(true);

            ViewCamera.OnCameraDrag += ScrollViewOnDrag;
            ViewCamera.OnCameraMoveFinished += ScrollViewOnMoveFinished;
            ViewCamera.OnCameraDragFinished += ScrollViewOnDragFinished;
            ViewCamera.OnEnabled += OnViewEnabled;

            // First pass without the map rect, so MapRectChanged is not raised yet;
            // DelayedUpdateMap does the full pass after DelayTime.
            UpdateMap(false);
            StartCoroutine(DelayedUpdateMap());
        }

        protected void OnDisable()
        {
            // Mirrors the subscriptions in OnEnable so handlers are not added twice across enable
            // cycles.
            ViewCamera.OnCameraDrag -= ScrollViewOnDrag;
            ViewCamera.OnCameraMoveFinished -= ScrollViewOnMoveFinished;
            ViewCamera.OnCameraDragFinished -= ScrollViewOnDragFinished;
            ViewCamera.OnEnabled -= OnViewEnabled;

            // Virtual offsets are folded into the local position and then cleared, so that
            // re-enabling starts from plain local coordinates at the same absolute place.
            _currentPos = CurrentPosition;
            VirtualCoordX = 0;
            VirtualCoordY = 0;
        }

        protected void Update()
        {
            if (IsViewDragMove)
            {
                // Tracks the view every frame between the first drag event and the move finish.
                ScrollViewOnRelativeMove();
            }
        }

        /// <summary>
        /// Re-anchors the NGUI panel and then the ViewBounds widget, because GetViewPosition and
        /// GetViewRect read ViewBounds' world position.
        /// </summary>
        private void UpdateViewBoundsPosition()
        {
            if (ViewBounds.panel)
            {
                ViewBounds.panel.ResetAnchors();
            }

            ViewBounds.ResetAndUpdateAnchors();
        }

        [ContextMenu("UpdateMap")]
        public void UpdateMap(bool updateMapRect = true)
        {
            // While the camera is inactive, view positions cannot be read, so the update is
            // deferred until the camera raises OnEnabled.
            if (!ViewCamera.gameObject.activeInHierarchy)
            {
                _waitViewEnabled = true;
                return;
            }

            UpdateViewBoundsPosition();
            // Stops any camera motion so it does not move the view away from the position set
            // below.
            ViewCamera.StopMoveCamera();

            var viewPosition = MapPosToScrollViewPosReal(_currentPos);
            SetViewPosition(viewPosition);
            // Anchors are updated again after the move so the rects below use the new view
            // position.
            UpdateViewBoundsPosition();

            if (updateMapRect)
            {
                RefreshMapRect(true);
            }

            // Not forced, so tiles are rebuilt only if the tile rect actually changed.
            RefreshMap();
        }

        public void RefreshVisibleRectForced()
        {
            // Recomputes both cell rects without raising MapRectChanged.
            RefreshMapRect(false);
        }

        private void OnViewEnabled()
        {
            if (_waitViewEnabled)
            {
                UpdateMap();
                // Cleared after the update so one deferral is replayed only once.
                _waitViewEnabled = false;
            }
        }

        private void RefreshMap(bool force = false)
        {
            var viewRect = GetViewRect();

            var lastTileRect = _currentTileRect;

            // With a view spanning x 0 to 500 and TileSize 100, columns 0 to 5 result; padding of
            // 1 widens them to -1 to 6, seven columns.
            FillRect(ref _currentTileRect, viewRect, TileSize);
            _currentTileRect.X1 -= AdditionalTileCount;
            _currentTileRect.X2 += AdditionalTileCount;
            _currentTileRect.Y1 -= AdditionalTileCount;
            _currentTileRect.Y2 += AdditionalTileCount;

            // The previous tile rect is compared so unchanged views skip FillTileRect entirely.
            if (!force && lastTileRect.Equals(_currentTileRect))
            {
                return;
            }

            FillTileRect(_currentTileRect, force);
        }

        public void OnCameraZoomed(ICameraZoom zoom)
        {
            // Zoom events from other zoom sources are ignored.
            if (CameraZoom != zoom)
            {
                return;
            }

            CurrentScale = zoom.GetZoom();
            MaxScale = zoom.GetMaxZoom();

            // Zoom changes the view size and, for Towers, the padding, so both rects and tiles are
            // recomputed; the map rect is not forced, so no event.
            RefreshMapRect(false);
            RefreshMap();
        }

        private void ScrollViewOnDrag()
        {
            // Drag events repeat while dragging; only the first one restarts the coroutine and
            // raises DragStarted.
            if (IsViewDragMove)
            {
                return;
            }

            // Started by name so it can be stopped by name here and in ScrollViewOnMoveFinished;
            // stopping first avoids two loops running.
            StopCoroutine("RefreshMapRectCoroutine");
            StartCoroutine("RefreshMapRectCoroutine");

            if (DragStarted != null)
            {
                DragStarted();
            }

            IsViewDragMove = true;
        }

        private void ScrollViewOnMoveFinished()
        {
            StopCoroutine("RefreshMapRectCoroutine");
            IsViewDragMove = false;

            // Fresh unpadded cell rect of where the view came to rest.
            MapRectStruct mapRectStruct = new MapRectStruct();
            FillRectVirtual(ref mapRectStruct, GetViewRect(), new Vector2(CellSize, CellSize));

            float zoomAdditionalRectSpace = ZoomAdditionalRectSpace;
            var additionalSpace = AdditionalRectSpace + new Vector2(zoomAdditionalRectSpace, zoomAdditionalRectSpace);
            // Drift of the top-left cell since the last drag finish, as a fraction of the view
            // size: last X1 10, now 4, width 8 gives 0.75.
            var distance = new Vector2(
                (float)(_lastOnDragFinishPos.X1 - mapRectStruct.X1) / mapRectStruct.Width,
                (float)(_lastOnDragFinishPos.Y1 - mapRectStruct.Y1) / mapRectStruct.Height);

            // Drift beyond the padding factor (0.75 above a padding of 0.5, say) forces the
            // refresh and so raises MapRectChanged.
            var coordInvalid = Mathf.Abs(distance.x) > additionalSpace.x || Mathf.Abs(distance.y) > additionalSpace.y;
            RefreshMapRect(coordInvalid);
        }

        private void ScrollViewOnDragFinished()
        {
            // Forced refresh first, so the snapshot below holds the new visible rect.
            RefreshMapRect(true);

            _lastOnDragFinishPos = _visibleRect;

            if (DragFinished != null)
            {
                DragFinished();
            }
        }

        private void ScrollViewOnRelativeMove()
        {
            // Position first, so any folding and its ForceUpdateMap happen before tiles are laid
            // out for this frame.
            RefreshPosition();
            RefreshMap();
            SetViewPosition(ViewTransform.localPosition);
        }

        /// <summary>
        /// Returns true when either axis was folded, in which case ForceUpdateMap has already
        /// rebuilt the map.
        /// </summary>
        protected bool SetMapPosition(MapPosStruct pos)
        {
            var x = pos.X;
            var y = pos.Y;
            var forceUpdateRequired = false;

            // Folding is skipped on an axis whose block size is -1.
            if (Mathf.Abs(pos.X) > ForceUpdateBlockX && ForceUpdateBlockX != -1)
            {
                VirtualCoordX += pos.X / ForceUpdateBlockX;
                x = pos.X % ForceUpdateBlockX;
                forceUpdateRequired = true;
            }

            if (Mathf.Abs(pos.Y) > ForceUpdateBlockY && ForceUpdateBlockY != -1)
            {
                VirtualCoordY += pos.Y / ForceUpdateBlockY;
                y = pos.Y % ForceUpdateBlockY;
                forceUpdateRequired = true;
            }

            var mapPos = new MapPosStruct(x, y);
            _currentPos = mapPos;
            if (forceUpdateRequired)
            {
                ForceUpdateMap();
            }

            return forceUpdateRequired;
        }

        protected void SetViewPosition(Vector3 pos)
        {
            ViewTransform.localPosition = pos;
        }

        private void RefreshPosition()
        {
            var viewPos = GetViewPosition();
            // Cell index from view position less half a cell: with CellSize 100, x 260 gives
            // (260-50)/100 = 2.1, cast to 2. The int cast truncates toward zero, so x -30 gives
            // -0.8 and maps to 0.
            var mapPos = new MapPosStruct((int)((viewPos.x - CellSize * 0.5f) / CellSize), (int)((viewPos.y - CellSize * 0.5f) / CellSize));

            // The event and SetMapPosition run only when the cell changes.
            if (mapPos.Equals(_currentPos))
            {
                return;
            }

            SetMapPosition(mapPos);

            if (PositionChanged != null)
            {
                PositionChanged();
            }
        }

        private void RefreshMapRect(bool force)
        {
            var rect = GetViewRect();
            var zoomAdditionalRectSpace = ZoomAdditionalRectSpace;

            // invalid is true when the padded rect differs from its previous value.
            var invalid = this.FillRect(ref _currentRect, rect, new Vector2(CellSize, CellSize), AdditionalRectSpace + new Vector2(zoomAdditionalRectSpace, zoomAdditionalRectSpace));
            FillRectVirtual(ref _visibleRect, rect, new Vector2(CellSize, CellSize));

            if (invalid && EmptinessTemplate != null)
            {
                // Emptiness views are refreshed only when the padded rect moved, over the visible
                // rect combined with EmptySpaceSize through AddArea.
                FillEmptinessRect(MapRectStruct.AddArea(_visibleRect, GlobalMapUtils.EmptySpaceSize));
            }

            // Unforced calls, such as from the timer and zoom, update the rects silently.
            if (force && MapRectChanged != null)
            {
                MapRectChanged();
            }
        }

        /// <summary>
        /// Бывает, что прокрутка остановилась где-то посреди перемещения. Высчитываем квадрат и убеждаемся, что остались в границах указанного количества доп квадратов.
        /// </summary>
        private IEnumerator RefreshMapRectCoroutine()
        {
            // Loops until stopped by name; the unforced refresh raises no event.
            while (true)
            {
                yield return new WaitForSeconds(1);
                RefreshMapRect(false);
            }
        }

        private void FillTileRect(MapRectStruct rect, bool force = false)
        {
            // Forced mode hides every tile and places all cells again, even ones already shown.
            if (force)
            {
                for (int i = 0; i < _showingObjects.Count; i++)
                {
                    _cache.Add(_showingObjects[i]);
                    _showingObjects[i].gameObject.SetActive(false);
                }

                _showingObjects.Clear();
            }
            else
            {
                // Otherwise only tiles outside the new rect are hidden, and gaps are filled below.
                ClearOutside(rect);
            }

            var xC = 0;
            var yC = 0;

            // A single counter walks the rect row by row: for a 3 by 2 rect, cells go (0,0),
            // (1,0), (2,0), then xC wraps and (0,1) follows. A rect of zero width or height gives
            // no iterations.
            for (int i = 0, size = rect.Width * rect.Height; i < size; i++)
            {
                var pos = new MapPosStruct(xC + rect.X1, yC + rect.Y1);
                // FindTileAtPos skips cells already shown, so no cell gets two tiles.
                if (force || FindTileAtPos(pos) == null)
                {
                    PositionObj(pos);
                }

                if (xC == rect.Width - 1)
                {
                    xC = 0;
                    yC++;
                }
                else
                {
                    xC++;
                }
            }
        }

        /// <summary>
        /// Очищает объекты, чьи координаты вне прямоугольника
        /// </summary>
        private void ClearOutside(MapRectStruct rect)
        {
            // The index advances only when a tile is kept, because RemoveAt shifts the next tile
            // into slot i.
            for (int i = 0; i < _showingObjects.Count;)
            {
                var tile = _showingObjects[i];

                var tilePos = tile.CurrentMapPos;
                // Each tile is treated as a one-cell rect so the rect containment test can decide
                // whether it lies inside.
                var testRect = new MapRectStruct { X1 = tilePos.X, Y1 = tilePos.Y, X2 = tilePos.X + 1, Y2 = tilePos.Y + 1 };

                if (!rect.Contains(testRect))
                {
                    _cache.Add(tile);
                    tile.gameObject.SetActive(false);
                    _showingObjects.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }


        private void FillEmptinessRect(MapRectStruct tileRect)
        {
            // Views that no longer touch the area are hidden first, so the existence check below
            // sees only kept views.
            ClearEmptiesOutside(tileRect);

            var outerRect = new MapRectStruct();
            var modLeft = tileRect.X1 % GlobalMapUtils.MapBlockSize;
            var modTop = tileRect.Y1 % GlobalMapUtils.MapBlockSize;

            // Shifts the area's start into one block with a non-negative remainder: with
            // MapBlockSize 60 and X1 -10, -10 % 60 is -10, so outer X1 becomes 50.
            outerRect.X1 = modLeft < 0 ? GlobalMapUtils.MapBlockSize + modLeft : modLeft;
            outerRect.Y1 = modTop < 0 ? GlobalMapUtils.MapBlockSize + modTop : modTop;
            outerRect.X2 = outerRect.X1 + tileRect.Width;
            outerRect.Y2 = outerRect.Y1 + tileRect.Height;

            // Offset from block-local back to world coordinates; in the example above, -10 - 50
            // gives -60.
            var xDif = tileRect.X1 - outerRect.X1;
            var yDif = tileRect.Y1 - outerRect.Y1;

            for (int x = outerRect.X1; x < outerRect.X2;)
            {
                // Columns are walked in chunks that stop at each multiple of 30 and at the area's
                // end.
                var dX = GetEmptinessStep(x, outerRect.X2);
                if (dX <= 0)
                {
                    break;
                }

                for (int y = outerRect.Y1; y < outerRect.Y2;)
                {
                    var dY = GetEmptinessStep(y, outerRect.Y2);
                    if (dY <= 0)
                    {
                        break;
                    }

                    var rect = new MapRectStruct();
                    // Each chunk is mapped back into block-local coordinates so it can be tested
                    // against the emptiness position table.
                    rect.X1 = x % GlobalMapUtils.MapBlockSize;
                    rect.Y1 = y % GlobalMapUtils.MapBlockSize;
                    rect.X2 = rect.X1 + dX;
                    rect.Y2 = rect.Y1 + dY;

                    for (var i = 0; i < GlobalMapUtils.EmptinessPositions.Length; i++)
                    {
                        var pos = GlobalMapUtils.EmptinessPositions[i];
                        if (!rect.Contains(pos))
                        {
                            continue;
                        }

                        // x - rect.X1 is the start of the block holding the chunk, so adding xDif
                        // and the table position gives the world position.
                        var truePos = new MapPosStruct(xDif + x - rect.X1 + pos.X, yDif + y - rect.Y1 + pos.Y);
                        // A view already at that position is kept, so repeated fills add no
                        // duplicates.
                        var showingView = _showingEmpties.Find(v => truePos.Equals(v.CurrentPosition));
                        if (showingView == null)
                        {
                            AddEmptiness(truePos, GlobalMapUtils.GetEmptinessId(i));
                        }
                    }

                    y += dY;
                }

                x += dX;
            }
        }

        private static int GetEmptinessStep(int x, int maxX)
        {
            // Distance to the next multiple of 30, capped at maxX: x 45 with maxX 100 gives 60 -
            // 45 = 15; x 95 gives 100 - 95 = 5.
            return Mathf.Min(30 * (1 + x / 30), maxX) - x;
        }

        private void AddEmptiness(MapPosStruct pos, int id)
        {
            GlobalMapEmptySpaceView emptiness;
            // Only a cached view with the same id is reused, since Init fixed its id when it was
            // created.
            var cacheIndex = _emptiesCache.FindLastIndex(v => v.EmptinessId == id);

            if (cacheIndex == -1)
            {
                // New views are created under Container and given their id once.
                var go = NGUITools.AddChild(Container.gameObject, EmptinessTemplate);
                emptiness = go.GetComponent<GlobalMapEmptySpaceView>();
                emptiness.Init(id);
            }
            else
            {
                emptiness = _emptiesCache[cacheIndex];
                _emptiesCache.RemoveAt(cacheIndex);
            }

            emptiness.gameObject.SetActive(true);
            emptiness.SetPosition(pos);
            _showingEmpties.Add(emptiness);
        }

        private void ClearEmptiesOutside(MapRectStruct rect)
        {
            // Each emptiness is treated as a square of EmptySpaceSize around its position; size 5
            // gives left 2 and right 3, spanning 5 cells.
            var left = GlobalMapUtils.EmptySpaceSize / 2;
            var right = GlobalMapUtils.EmptySpaceSize / 2 + GlobalMapUtils.EmptySpaceSize % 2;

            for (int i = 0; i < _showingEmpties.Count;)
            {
                var emptiness = _showingEmpties[i];

                var emptinessPos = emptiness.CurrentPosition;
                var testRect = new MapRectStruct();
                testRect.X1 = emptinessPos.X - left;
                testRect.X2 = emptinessPos.X + right;
                testRect.Y1 = emptinessPos.Y - left;
                testRect.Y2 = emptinessPos.Y + right;

                // A view stays while it overlaps the area at all, not only when fully inside.
                if (!rect.Intersects(testRect))
                {
                    _emptiesCache.Add(emptiness);
                    emptiness.gameObject.SetActive(false);
                    _showingEmpties.RemoveAt(i);
                }
                else
                {
                    // As in ClearOutside, the index advances only when nothing was removed.
                    i++;
                }
            }
        }

        private GlobalMapTileView FindTileAtPos(MapPosStruct pos)
        {
            // Linear scan over the shown tiles, called for each cell of a non-forced fill.
            return _showingObjects.FirstOrDefault(tile => tile.CurrentMapPos.Equals(pos));
        }

        private int GetTileIndex(MapPosStruct pos)
        {
            if (TileSprites == null || TileSprites.Count == 0)
            {
                throw new InvalidOperationException("Tile Textures are not inited!");
            }


            var size = TileSprites.Count;
            if (size <= 1)
            {
                // With one sprite every tile uses index 0, without calling GlobalMapUtils.
                return 0;
            }

            // With more sprites, the index comes from GlobalMapUtils based on the cell position
            // and the sprite count.
            return GlobalMapUtils.GetRandomTileIndex(pos, size);
        }

        private void PositionObj(MapPosStruct pos)
        {
            var tile = GetFreeTile(GetTileIndex(pos));
            // The tile from GetFreeTile is already listed in _showingObjects.
            tile.Set(pos);
        }

        private GlobalMapTileView GetFreeTile(int tileIndex)
        {
            // Index bounds are checked because it selects both the sprite and the cache key.
            if (tileIndex < 0 || tileIndex >= TileSprites.Count)
            {
                throw new InvalidOperationException("Wrong tile index counted");
            }

            // A cached tile is reused only when its sprite index matches, because Init sets the
            // sprite only at creation.
            GlobalMapTileView tile = GetFreeFromCache(tileIndex);
            if (tile == null)
            {
                GameObject go = Instantiate(Template);
                if (go == null)
                {
                    return null;
                }

                tile = go.GetComponent<GlobalMapTileView>();
                if (tile == null)
                {
                    return null;
                }

                // New tiles are bound to Container, their sprite, index and TileSize once; reused
                // tiles are just reactivated.
                tile.Init(Container.transform, TileSprites[tileIndex], tileIndex, TileSize);
            }
            else
            {
                tile.gameObject.SetActive(true);
            }

            _showingObjects.Add(tile);
            return tile;
        }

        private GlobalMapTileView GetFreeFromCache(int tileIndex)
        {
            // The first cached tile with a matching index is taken and removed from the cache.
            var foundIndex = _cache.FindIndex(tile => tile.TileIndex == tileIndex);
            if (foundIndex == -1)
            {
                return null;
            }

            var foundTile = _cache[foundIndex];
            _cache.RemoveAt(foundIndex);

            return foundTile;
        }

        private void ForceUpdateMap()
        {
            // Full reposition and forced map rect, then a forced tile rebuild, which runs even
            // when the local tile rect comes out the same.
            UpdateMap(true);
            RefreshMap(true);

            if (VirtualPositionChanged != null)
            {
                VirtualPositionChanged();
            }
        }

        #region Misc methods

        public Vector3 GetViewPosition()
        {
            // ViewBounds' world position is taken into the parent's space and the custom offset
            // removed, so the result is in map pixel space.
            var viewPosRaw = ViewBounds.transform.position;
            var viewPos = base.transform.parent.InverseTransformPoint(viewPosRaw) - (Vector3)CustomScrollOfffset;
            if (SingletonBehavior<GlobalMapUtils>.Instance.InvertMapAxisY)
            {
                // The Y flip follows a global setting, so view positions match the map's Y
                // direction.
                viewPos.y = -viewPos.y;
            }
            return viewPos;
        }

        public float? GetViewRotation()
        {
            // The view has no rotation to report.
            return null;
        }

        public bool IsViewRectContainsPoint(Vector3 point)
        {
            // Point test against the same rect as GetViewRect, menu bands excluded.
            return GetViewRect().Contains(point);
        }

        public Rect GetViewRect()
        {
            var viewPos = GetViewPosition();
            // Both axes scale by localScale.x: bounds 800 by 600 at scale 2 give 1600 by 1200.
            var viewSize = new Vector2(ViewBounds.width, ViewBounds.height) * ViewTransform.localScale.x;

            // With that size, TopMenusHeight 100 and BottomMenusHeight 50, yMin is centre - 600 +
            // 100 and the height is 1050.
            return new Rect(viewPos.x - viewSize.x / 2, viewPos.y - viewSize.y / 2 + TopMenusHeight, viewSize.x, viewSize.y - TopMenusHeight - BottomMenusHeight);
        }


        private bool FillRect(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize, Vector2 additionalScreenMultiplier)
        {
            // The old corners are kept to report whether anything changed.
            var x1 = rect.X1;
            var x2 = rect.X2;
            var y1 = rect.Y1;
            var y2 = rect.Y2;

            FillRectVirtual(ref rect, pixelRect, cellSize);

            if (additionalScreenMultiplier.x > 0 || additionalScreenMultiplier.y > 0)
            {
                // Padding is truncated to whole cells; it runs if either factor is positive, with
                // 0 adding nothing on that axis.
                int wAdd = (int)(rect.Width * additionalScreenMultiplier.x);
                int hAdd = (int)(rect.Height * additionalScreenMultiplier.y);

                rect.X1 -= wAdd;
                rect.Y1 -= hAdd;
                rect.X2 += wAdd;
                rect.Y2 += hAdd;
            }

            return rect.X1 != x1 || rect.X2 != x2 || rect.Y1 != y1 || rect.Y2 != y2;
        }

        private static void FillRect(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize)
        {
            // Floor and ceiling take in partly visible cells: xMin -50 and xMax 250 with cell 100
            // give -1 and 3.
            rect.X1 = (int)Math.Floor(pixelRect.xMin / cellSize.x);
            rect.Y1 = (int)Math.Floor(pixelRect.yMin / cellSize.y);
            rect.X2 = (int)Math.Ceiling(pixelRect.xMax / cellSize.x);
            rect.Y2 = (int)Math.Ceiling(pixelRect.yMax / cellSize.y);
        }

        private void FillRectVirtual(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize)
        {
            // The block offset is a whole number, so adding it before rounding equals adding it
            // after.
            rect.X1 = (int)Math.Floor(pixelRect.xMin / cellSize.x + VirtualCoordBlockX);
            rect.Y1 = (int)Math.Floor(pixelRect.yMin / cellSize.y + VirtualCoordBlockY);
            rect.X2 = (int)Math.Ceiling(pixelRect.xMax / cellSize.x + VirtualCoordBlockX);
            rect.Y2 = (int)Math.Ceiling(pixelRect.yMax / cellSize.y + VirtualCoordBlockY);
        }

        private IEnumerator DelayedUpdateMap()
        {
            yield return new WaitForSeconds(DelayTime);
            // Full update, including the map rect and MapRectChanged, once DelayTime has passed.
            UpdateMap();
        }

        public Vector3 MapPosToRealPosVirtual(MapPosStruct position)
        {
            // Converts through GlobalMapUtils, offset by half a cell so the result refers to the
            // cell's centre.
            return SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPositionVirtual(
                position,
                CellSize,
                new Vector2(CellSize * 0.5f, CellSize * 0.5f));
        }

        public Vector3 MapPosToRealPosReal(MapPosStruct position)
        {
            // Same half-cell offset as MapPosToRealPosVirtual, using the Real conversion of
            // GlobalMapUtils.
            return SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPositionReal(
                position,
                CellSize,
                new Vector2(CellSize * 0.5f, CellSize * 0.5f));
        }

        public Vector3 MapPosToScrollViewPosVirtual(MapPosStruct position)
        {
            // The custom offset is added back, undoing its removal in GetViewPosition.
            Vector3 positionCenter = MapPosToRealPosVirtual(position) + (Vector3)CustomScrollOfffset;

            if (ViewCamera.Camera.orthographic)
            {
                return positionCenter;
            }

            // With a perspective camera, the camera-to-bounds offset is added in parent space,
            // with z zeroed so depth is not changed.
            var additionalPos =
                transform.parent.transform.InverseTransformPoint(ViewTransform.transform.position - ViewBounds.transform.position);
            additionalPos.z = 0;

            return positionCenter + additionalPos;
        }

        public Vector3 MapPosToScrollViewPosReal(MapPosStruct position)
        {
            // Same as MapPosToScrollViewPosVirtual, based on the Real conversion; UpdateMap uses
            // it to place the view.
            Vector3 positionCenter = MapPosToRealPosReal(position) + (Vector3)CustomScrollOfffset;
            if (ViewCamera.Camera.orthographic)
            {
                return positionCenter;
            }

            var additionalPos =
                transform.parent.transform.InverseTransformPoint(ViewTransform.transform.position - ViewBounds.transform.position);
            additionalPos.z = 0;

            return positionCenter + additionalPos;
        }

        #endregion
    }
}
