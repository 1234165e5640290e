/*
 * Moves and scales a background layer to follow an orthographic camera, giving a parallax effect.
 * Start caches the transforms and the camera's CameraZoom, and records the layer's starting local
 * position, scale and world position. It also computes the movement range from SectorSize and the
 * camera's orthographic size. In each frame where the camera has moved, Update rescales the layer
 * from the current zoom and repositions it through ParallaxHelper.MoveObject. The tilt from
 * ParallaxHelper.Tilt is applied every frame, whether or not the camera moved.
 */
using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Sector
{
	public class SectorBackgroundParallax : MonoBehaviour
	{
		public float MaxScale = 2f;
		public Vector2 maxXAndY;
		public Vector2 minXAndY;
		public Vector2 SideOffset = new Vector2(3, 3);
		public Vector2 SectorSize;
		public Vector2 TiltOffsetCoeficient = new Vector2(3, 3);
		
		public Camera Target;
		private CameraZoom _targetZoom;

		private Transform _targetTransform;
		private Transform _gameObjectTransform;

		private float _currentScale;

		private Vector3 _prevCameraPos;

		private Vector2 _positionRange;
		private Vector3 _originalOffset;
		private Vector3 _tiltOffset;
		private Vector2 _previousTiltOffset;

		protected void Start()
		{
			_targetTransform = Target.transform;
			_targetZoom = Target.GetComponent<CameraZoom>();
			_gameObjectTransform = gameObject.transform;

			_tiltOffset = _gameObjectTransform.position;
			_originalOffset = _gameObjectTransform.localPosition;
			_currentScale = _gameObjectTransform.localScale.x;
			_prevCameraPos = _targetTransform.localPosition;

			// Computed once from the starting orthographic size; later changes to that size do not
			// update it.
			_positionRange = ParallaxHelper.CalculateRange(SectorSize, Target.orthographicSize);

			CheckCameraScale();
			_prevCameraPos = _targetTransform.localPosition;
			_gameObjectTransform.localPosition = ParallaxHelper.MoveObject(ref _prevCameraPos, _positionRange, MaxScale,
				_currentScale, _gameObjectTransform.localScale.x, SideOffset, _originalOffset, minXAndY, maxXAndY);
		}

		protected void Update()
		{
			if (_targetTransform.localPosition != _prevCameraPos)
			{
				CheckCameraScale();
				
				_prevCameraPos = _targetTransform.localPosition;
				_gameObjectTransform.localPosition = ParallaxHelper.MoveObject(ref _prevCameraPos, _positionRange, MaxScale,
					_currentScale, _gameObjectTransform.localScale.x, SideOffset, _originalOffset, minXAndY, maxXAndY);
			}
			_gameObjectTransform.position = ParallaxHelper.Tilt(ref _tiltOffset, ref _previousTiltOffset, TiltOffsetCoeficient,  _currentScale, _gameObjectTransform.position);
		}

		private void CheckCameraScale()
		{
			// Linear in zoom: with MaxScale 2, MaxZoom 3 and Zoom 1 the scale is (2-1)/(3-1)*1+1 =
			// 1.5, and at Zoom 0 it is 1.
			_currentScale = (MaxScale-1)/(_targetZoom.MaxZoom - 1) * _targetZoom.Zoom + 1;
			_gameObjectTransform.localScale = new Vector3(_currentScale, _currentScale, _currentScale);
		}
	}
}
