/*
 * Tracks which part of the flat map a 3D camera shows. When the camera is dragged, zoomed or
 * rotated, or finishes a move, Refresh casts the four viewport corners onto the ground plane. It
 * builds an indented four-cornered outline and its bounding box in map units, and takes the
 * outline's centre as the current map position. OnTrapeziumChanged and PositionChanged report each
 * rebuild, while MapRectChanged fires only when a drag ends or a refresh is forced. Init must run
 * before the first refresh, because it fetches the camera the corner rays use.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Cameras;
using Assets.Core.Views.Base.Common.Map;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.UnityUI.Common.Camera;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;

using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public class UUIScrollMapController : MonoBehaviour, IRectSettable, IGlobalMapScrollViewController
    {
        public UniversalCamera3D ViewCamera;
        /// <summary>
        /// _scale converts between map and world positions through GlobalMapHelper; _indent is the
        /// amount passed to ResizeLine for each corner of the outline.
        /// </summary>
        [SerializeField] int _scale;
        [SerializeField] int _indent = 20;

        Camera _camera;

        MapPosStruct _currentPos;
        MapRectStruct _currentBBox;
        /// <summary>
        /// Frame of the last refresh, so drag and zoom events in the same frame rebuild the outline
        /// only once.
        /// </summary>
        int _lastUpdate;
        Tetragon _currentTrapezium;
        /// <summary>
        /// Horizontal ground plane through the origin; corners are projected onto it, and their x
        /// and z become the 2D points.
        /// </summary>
        Plane _groundPlane = new Plane(new Vector3(0, 1, 0), Vector3.zero);
        /// <summary>
        /// Unbounded until SetMapRect supplies a real rect.
        /// </summary>
        MapRectStruct _mapRect = new MapRectStruct(int.MinValue, int.MaxValue, int.MinValue, int.MaxValue);

        public event Action MapRectChanged;
        public event Action PositionChanged;
        public event Action<bool> OnTrapeziumChanged;

        public int Scale { get { return _scale; } }
        public Tetragon CurrentTrapezium { get { return _currentTrapezium; } }
        public MapRectStruct CurrentRect { get { return _currentBBox; } }

        public IDraggableCamera View { get { return ViewCamera; } }
        public ICameraZoom ZommCamera { get { return ViewCamera; } }

        public MapRectStruct MapRect { get { return _mapRect; } }

        public MapPosStruct CurrentPosition
        {
            get
            {
                return _currentPos;
            }
            set
            {
                // Setting an equal position does nothing: no event and no camera move.
                if (_currentPos.Equals(value))
                    return;

                _currentPos = value;
                if (PositionChanged != null)
                {
                    PositionChanged();
                }
                    
                ViewCamera.SetPosition(GlobalMapHelper.MapPosToRealPos(_currentPos, _scale));

                // The refresh is skipped while the object is inactive in the hierarchy, and
                // Refresh also returns early if it already ran this frame. When it does run, it
                // may reset the position to the projected centre and raise PositionChanged a
                // second time.
                if (gameObject.activeSelf && gameObject.activeInHierarchy)
                {
                    OnRefresh();
                    OnDragFinished();
                }
            }
        }

        public Vector3 CurrentRotation
        {
            get
            {
                return ViewCamera.RotationPoint.eulerAngles;
            }
            set
            {
                ViewCamera.SetRotation(value);
            }
        }

        public void Init()
        {
            ViewCamera.Init();
            _camera = ViewCamera.GetCamera();
        }

        public void SetMapRect(MapRectStruct rect)
        {
            // A rect with all four coordinates zero is ignored, keeping the previous rect and
            // camera limits.
            if (rect.X1 == 0
                && rect.X2 == 0
                && rect.Y1 == 0
                && rect.Y2 == 0)
                return;
             _mapRect = rect;

            // _mapRect keeps map units, while the camera limits take the rect multiplied by
            // _scale. X bounds become top and bottom, Y bounds become left and right, and zoom-in
            // and zoom-out get the same limits.
            rect *= _scale;
            ViewCamera.ZoomInConstain.top = ViewCamera.ZoomOutConstain.top = rect.X1;
            ViewCamera.ZoomInConstain.bottom = ViewCamera.ZoomOutConstain.bottom = rect.X2;
            ViewCamera.ZoomInConstain.left = ViewCamera.ZoomOutConstain.left = rect.Y1;
            ViewCamera.ZoomInConstain.right = ViewCamera.ZoomOutConstain.right = rect.Y2;
        }

        public void RefreshVisibleRectForced()
        {
            // Forced bypasses the once-per-frame guard, and MapRectChanged follows so listeners
            // rebuild at once.
            Refresh(true, true);
            OnDragFinished();
        }

        void OnEnable()
        {
            ViewCamera.OnCameraDrag += OnRefresh;
            ViewCamera.OnCameraRotate += OnRotatedRefresh;
            ViewCamera.OnCameraZoom += OnRefresh;
            ViewCamera.OnCameraDragFinished += OnDragFinished;
            ViewCamera.OnCameraMoveFinished += OnRotatedRefresh;
        }

        void OnDisable()
        {
            ViewCamera.OnCameraDrag -= OnRefresh;
            ViewCamera.OnCameraRotate -= OnRotatedRefresh;
            ViewCamera.OnCameraZoom -= OnRefresh;
            ViewCamera.OnCameraDragFinished -= OnDragFinished;
            ViewCamera.OnCameraMoveFinished -= OnRotatedRefresh;
        }

        void Refresh(bool isRotated, bool forced = false)
        {
            var frame = Time.frameCount;
            if (frame == _lastUpdate && !forced)
                return;
            _lastUpdate = frame;
            // Viewport corners in order bottom-left, top-left, top-right, bottom-right, each
            // projected to a ground point.
            Vector2 v1 = GetGroundPoint(new Vector3(0, 0));
            Vector2 v2 = GetGroundPoint(new Vector3(0, 1));
            Vector2 v3 = GetGroundPoint(new Vector3(1, 1));
            Vector2 v4 = GetGroundPoint(new Vector3(1, 0));

            var p1 = GlobalMapHelper.BisectrixPoint(v4, v1, v2);
            var p2 = GlobalMapHelper.BisectrixPoint(v1, v2, v3);
            var p3 = GlobalMapHelper.BisectrixPoint(v2, v3, v4);
            var p4 = GlobalMapHelper.BisectrixPoint(v3, v4, v1);

            // l1 is where the lines from v1 and v4 through their bisector points cross, and l2 the
            // same for v2 and v3. Each is then passed to ResizeLine with a corner and _indent to
            // give the outline points l3 to l6.
            var l1 = GlobalMapHelper.LineIntersectLine(v1, p1, v4, p4);
            var l2 = GlobalMapHelper.LineIntersectLine(v2, p2, v3, p3);

            var l3 = GlobalMapHelper.ResizeLine(l1, v1, _indent);
            var l4 = GlobalMapHelper.ResizeLine(l2, v2, _indent);
            var l5 = GlobalMapHelper.ResizeLine(l2, v3, _indent);
            var l6 = GlobalMapHelper.ResizeLine(l1, v4, _indent);

            _currentBBox = GlobalMapHelper.BuildBoundingBox(l3, l4, l5, l6) / _scale;
            _currentTrapezium = new Tetragon() { p1 = l3, p2 = l4, p3 = l5, p4 = l6 };

            // The crossing of the outline's diagonals is taken as the view's centre on the map.
            var point = GlobalMapHelper.LineIntersectLine(l3, l5, l4, l6);
            RefreshPosition(point);

            if (OnTrapeziumChanged != null)
                OnTrapeziumChanged(isRotated);
        }

        void RefreshPosition(Vector2 position)
        {
            var mapPos = GlobalMapHelper.RealPosToMapPos(position, _scale);
            // Unlike the CurrentPosition setter, this never moves the camera.
            if (_currentPos.Equals(mapPos))
                return;
            _currentPos = mapPos;
            if (PositionChanged != null)
                PositionChanged();
        }
        
        Vector2 GetGroundPoint(Vector3 position)
        {
            Ray ray = _camera.ViewportPointToRay(position);
            float dist;
            // Plane.Raycast returns false for a ray parallel to or pointing away from the plane;
            // that corner then becomes the origin.
            if (!_groundPlane.Raycast(ray, out dist))
                return Vector3.zero;

            var point = ray.GetPoint(dist);
            return new Vector2(point.x, point.z);
        }

        void OnRefresh()
        {
            Refresh(false);
        }

        void OnRotatedRefresh()
        {
            Refresh(true);
        }

        void OnDragFinished()
        {
            if (MapRectChanged != null)
                MapRectChanged();
        }
    }
}
