using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.UnityUI.Common.Swipe;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.UnityUI.Extensions.UI;
using System.Linq;
using UnityEngine.Events;

namespace Assets.Core.Views.UnityUI.Common.Cameras
{
	/// <summary>
	/// Drags the camera only vertically, keeps momentum after release and springs back inside
	/// RectForBounds.
	/// </summary>
	public class UUIDragCamera : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragReceiver
	{
		/// <summary>
		/// Lerp speed per second of the spring-back toward the constrained position.
		/// </summary>
		private const float _springVelocity = 10f;

		/// <summary>
		/// Only its natural log enters the momentum decay: 12 gives about 2.5 per second, while 1
		/// gives 0, leaving only the spring coefficient to slow momentum.
		/// </summary>
		[Range(1, 100)]
		public float DampenCoefficient = 12f;

		public UnityEngine.Camera Camera;
		public PivotType ContentPivot;
		public Transform ScaleProvider;
		public bool SetCameraDepthByLayer;
		public int DepthDelta;

		public event Action<Vector3> OnMoveEvent;

		public event Action OnBeginDragEvent;

		private bool _movingWithMomentum;
		private bool _damped;
		private long _lastFramesCount;
		private RectTransform _rectForBounds;
		/// <summary>
		/// Scales drag and momentum. It is 1 inside the bounds and lower the further the camera is
		/// past them.
		/// </summary>
		private float _springCoefficient = 1f;

		private Vector2 _momentum;

		private Vector3 _springOffset;

		public RectTransform RectForBounds
		{
			get { return _rectForBounds; }
			set { _rectForBounds = value; }
		}

		/// <summary>
		/// +1 only for a Top pivot; every other pivot gives -1.
		/// </summary>
		public int Sign => ContentPivot != PivotType.Top ? -1 : 1;

		private Canvas _canvas;
		/// <summary>
		/// The Canvas scale factor of ScaleProvider, or 1 when ScaleProvider or its Canvas is
		/// missing. The Canvas is cached once found.
		/// </summary>
		public float ScaleFactor
		{
			get
			{
				if (ScaleProvider == null)
				{
					return 1f;
				}

				if (_canvas == null)
				{
					_canvas = ScaleProvider.GetComponent<Canvas>();
				}

				if (_canvas == null)
				{
					return 1f;
				}

				return _canvas.scaleFactor;
			}
		}

		/// <summary>
		/// Unlike ScaleFactor this has no fallback, so ScaleProvider must be assigned.
		/// </summary>
		protected Vector3 scale => ScaleProvider.localScale;

		/// <summary>
		/// Puts this camera DepthDelta above its layer's camera. Depth is left alone when the layer
		/// has no camera.
		/// </summary>
		protected void Awake()
		{
			if (!SetCameraDepthByLayer)
			{
				return;
			}

			var layerCamera = AppViewModel.Layers.GetLayerCamera(Camera.gameObject.layer);
			if (layerCamera)
			{
				Camera.depth = layerCamera.depth + DepthDelta;
			}
		}

		/// <summary>
		/// Transform passed value from Screen Space to relative camera position
		/// </summary>
		/// <param name="index">(Vector 3) Index = (0, 1, 2) for the axis (x, y, z), (Vector 2) Index = (0, 1)</param>
		/// <param name="value">value to transform</param>
		/// <param name="sign">is it positive or negative value</param>
		/// <param name="useScaleFactor">If it is necessary to calculate Scale Factor (used for touches)</param>
		/// <returns>value in relative camera position</returns>
		public float ToCameraLocal(int index, float value, int sign = 1, bool useScaleFactor = false)
		{
			// Any sign becomes -1 or 1; zero counts as positive.
			sign = sign < 0 ? -1 : 1;

			if (useScaleFactor)
			{
				return (value * scale[index] * sign) / ScaleFactor;
			}
			else
			{
				return (value * scale[index] * sign);
			}
		}

		/// <summary>
		/// Transform passed Vector3 from Screen Space to relative camera position
		/// </summary>
		/// <param name="vector ">Vector3 to transform</param>
		/// <param name="sign">is it positive or negative value</param>
		/// <param name="useScaleFactor">If it is necessary to calculate Scale Factor (used for touches)</param>
		/// <returns>Vector3 in relative camera position</returns>
		public Vector3 ToCameraLocalVector3(Vector3 vector, int sign = 1, bool useScaleFactor = false)
		{
			sign = sign < 0 ? -1 : 1;

			if (useScaleFactor)
			{
				vector.x = (vector.x * (scale.x * sign) / ScaleFactor);
				vector.y = (vector.y * (scale.y * sign) / ScaleFactor);
				vector.z = (vector.z * (scale.z * sign) / ScaleFactor);
			}
			else
			{
				vector.x = (vector.x * (scale.x * sign));
				vector.y = (vector.y * (scale.y * sign));
				vector.z = (vector.z * (scale.z * sign));
			}

			return vector;
		}

		/// <summary>
		/// Transform passed Vector2 from Screen Space to relative camera position
		/// </summary>
		/// <param name="vector">Vector2 to transform</param>
		/// <param name="sign">is it positive or negative value</param>
		/// <param name="useScaleFactor">If it is necessary to calculate Scale Factor (used for touches)</param>
		/// <returns>Vector2 in relative camera position</returns>
		public Vector2 ToCameraLocalVector2(Vector2 vector, int sign = 1, bool useScaleFactor = false)
		{
			sign = sign < 0 ? -1 : 1;

			if (useScaleFactor)
			{
				vector.x = (vector.x * (scale.x * sign) / ScaleFactor);
				vector.y = (vector.y * (scale.y * sign) / ScaleFactor);
			}
			else
			{
				vector.x = (vector.x * (scale.x * sign));
				vector.y = (vector.y * (scale.y * sign));
			}

			return vector;
		}

		/// <summary>
		/// Returns true while the camera is past the bounds. An immediate call snaps it back.
		/// Otherwise only the drag is damped, e.g. 30 past with size 300 gives 0.9.
		/// </summary>
		public bool ConstrainToBounds(bool immediate = false)
		{
			if (_rectForBounds != null)
			{
				var constrainOffset = CalculateConstrainOffset();
				if (constrainOffset.sqrMagnitude > 0f)
				{
					if (immediate)
					{
						Camera.transform.position -= constrainOffset;
					}
					else
					{
						_springCoefficient = Mathf.Clamp01(1f - Mathf.Abs(constrainOffset.magnitude / Camera.orthographicSize));
					}

					return true;
				}
				else
				{
					_springCoefficient = 1f;
				}
			}

			return false;
		}

		/// <summary>
		/// An immediate stop always ends motion. Otherwise momentum stops only once it has carried
		/// the camera out of bounds.
		/// </summary>
		public void StopMoving(bool immidiate)
		{
			if (immidiate)
			{
				DisableMoving();
			}
			else
			{
				if (_movingWithMomentum)
				{
					if (ConstrainToBounds(false))
					{
						DisableMoving();
					}
				}
			}
		}

		/// <summary>
		/// World-space bottom-left and top-right of the viewport.
		/// </summary>
		public Vector3[] GetCameraCorners()
		{
			var result = new Vector3[2];
			result[0] = new Vector3(Camera.rect.xMin * Screen.width, Camera.rect.yMin * Screen.height, 0);
			result[1] = new Vector3(Camera.rect.xMax * Screen.width, Camera.rect.yMax * Screen.height, 0);
			result[0] = Camera.ScreenToWorldPoint(result[0]);
			result[1] = Camera.ScreenToWorldPoint(result[1]);

			return result;
		}

		#region [IPointerDownHandler, IPointerUpHandler, IDragReceiver]

		public void OnPointerDown(PointerEventData eventData)
		{
			// Pressing cancels momentum left over from an earlier drag.
			_momentum = Vector3.zero;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (OnBeginDragEvent != null)
			{
				OnBeginDragEvent();
			}

			DisableMoving();
			_movingWithMomentum = false;
			// Used at drag end to turn the summed momentum into a per-frame average.
			_lastFramesCount = Time.frameCount;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (enabled == false)
			{
				return;
			}

			// The screen delta is converted using scale and canvas scale factor, then damped past
			// the bounds. GetAvailableOffset picks the axes that move the camera.
			var deltaPosition = ToCameraLocalVector2(eventData.delta, 1, true);
			deltaPosition *= _springCoefficient;

			Camera.transform.position -= GetAvailableOffset(deltaPosition);

			RaiseOnMove();

			ConstrainToBounds(false);
			_momentum += deltaPosition;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			var framesCountPassed = (Time.frameCount - _lastFramesCount);
			// E.g. 120 units over 10 frames leaves momentum of 12 per frame.
			_momentum /= framesCountPassed;

			EndDrag();
		}

		#endregion

		private void RaiseOnMove()
		{
			if (OnMoveEvent != null)
			{
				OnMoveEvent(Camera.transform.position);
			}
		}

		/// <summary>
		/// Aims the spring at the nearest in-bounds position. Springing starts only when more than
		/// 0.01 out of bounds.
		/// </summary>
		private void EndDrag()
		{
			var constrainOffset = CalculateConstrainOffset();
			_springCoefficient = 1f;
			_springOffset = Camera.transform.position - constrainOffset;
			_damped = (constrainOffset.magnitude > 0.01f ? true : false);
			_movingWithMomentum = true;
		}

		private void DisableMoving()
		{
			_damped = false;
			_movingWithMomentum = false;
			_springOffset = Vector3.zero;
			_momentum = Vector3.zero;
		}

		/// <summary>
		/// How far the viewport sticks out past the bounds rect, positive above. When the viewport
		/// is taller than the rect, a Bottom pivot aligns bottoms and a Top pivot aligns tops. The
		/// lower check runs second and wins when both edges stick out.
		/// </summary>
		/// <summary>
		/// The part of a drag offset the camera follows: only y.
		/// </summary>
		protected virtual Vector3 GetAvailableOffset(Vector3 offset)
		{
			return new Vector3(0f, offset.y);
		}

		protected virtual Vector3 CalculateConstrainOffset()
		{
			if (_rectForBounds == null)
			{
				return Vector3.zero;
			}

			var constrainOffset = Vector2.zero;
			var corners = new Vector3[4];
			_rectForBounds.GetWorldCorners(corners);

			var cameraCorners = GetCameraCorners();

			var rectCornersHeight = corners[2].y - corners[0].y;
			var cameraCornersHeight = cameraCorners[1].y - cameraCorners[0].y;
			var yOffset = cameraCornersHeight <= rectCornersHeight
				? 0
				: cameraCornersHeight - rectCornersHeight;

			if (cameraCorners[1].y > corners[2].y)
			{
				constrainOffset.y = cameraCorners[1].y - corners[2].y;
				if (ContentPivot == PivotType.Bottom)
				{
					constrainOffset.y -= yOffset;
				}
			}

			if (cameraCorners[0].y < corners[0].y)
			{
				constrainOffset.y = cameraCorners[0].y - corners[0].y;
				if (ContentPivot == PivotType.Top)
				{
					constrainOffset.y += yOffset;
				}
			}

			return constrainOffset;
		}

		/// <summary>
		/// Springing takes priority and skips momentum that frame; it ends within 0.0001.
		/// </summary>
		protected void Update()
		{
			if (_damped)
			{
				var delta = Camera.transform.position - _springOffset;
				if (delta.magnitude > 0.0001)
				{
					Camera.transform.position = Vector3.Lerp(Camera.transform.position,
						_springOffset,
						Time.deltaTime * _springVelocity);

					RaiseOnMove();
					return;
				}
				else
				{
					DisableMoving();
				}
			}

			if (_movingWithMomentum)
			{
				if (_momentum.magnitude > 0.0005)
				{
					// Each frame momentum is multiplied by the spring coefficient and eased toward
					// zero. Each out-of-bounds frame lowers the coefficient by 0.1.
					_momentum = Vector2.Lerp(
						_momentum * _springCoefficient,
						Vector2.zero,
						Time.deltaTime * Mathf.Log(DampenCoefficient));

					Camera.transform.position -= GetAvailableOffset(_momentum);

					RaiseOnMove();

					if (ConstrainToBounds(false))
					{
						_springCoefficient -= 0.1f;
					}
				}
				else
				{
					// Once momentum runs out, EndDrag rearms the spring if the camera rests out of
					// bounds.
					_movingWithMomentum = false;
					EndDrag();
				}
			}
		}
	}
}
