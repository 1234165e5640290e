/*
 * Moves a camera along two arcs around Center, each driven by an ArcMover: a horizontal arc and a
 * vertical arc. Drag deltas are scaled down, the horizontal mover's result is fed to the vertical
 * one as its start point, and the combined offset is added to Center. While the camera is not
 * pressed, Update lets both movers coast on momentum. Near either end of an arc, the camera either
 * tilts away from its starting rotation or turns toward LookTarget. Awake must run first, because
 * it caches the transform and the default rotation that all later steps build on.
 */
using System;

using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Cameras
{
	[RequireComponent(typeof(Camera))]
	public class ArcDragCamera : MonoBehaviour
	{
		public GameObject LookTarget;

		/// <summary>
		/// The attribute names UpdateArcsProperties as its edit callback; that method copies Size
		/// and Center into both movers.
		/// </summary>
		[ObservableProperty(EditedCallbackName = "UpdateArcsProperties")]
		public Vector3 Size;

		[ObservableProperty(EditedCallbackName = "UpdateArcsProperties")]
		public Vector3 Center;

		private Transform _transform;
		private bool _isPressed;
		/// <summary>
		/// Drag deltas are divided by this before they reach the movers, so with 100 a delta of 50
		/// becomes 0.5.
		/// </summary>
		public float DragDivideCoff = 100f;
		public bool UseSmoothLookAt = true;
		public float Smooth = 1.5f;
		[Range(0f, 1f)]
		public float LookAtPart = 0.25f;
		[Range(0f, 1f)]
		public float RotatePart = 0.25f;
		/// <summary>
		/// Captured in Awake; tilt is always applied to this rotation, never to the current one.
		/// </summary>
		private Quaternion _defRotation = Quaternion.identity;

		public ArcMover ArcHorizontalMover = new ArcMover(true);

		public ArcMover ArcVerticalMover = new ArcMover(false);

		private void Awake()
		{
			// Sizes and centers must be copied before the movers' own UpdateProperties and before
			// GetCameraPosition reads them.
			UpdateArcsProperties();
			ArcHorizontalMover.UpdateProperties();
			ArcVerticalMover.UpdateProperties();

			_transform = transform;
			_transform.localPosition = GetCameraPosition();
			_defRotation = _transform.localRotation;
		}

		private void UpdateArcsProperties()
		{
			// Both arcs share Size.z as their first axis; the horizontal arc takes Size.x as its
			// second axis and the vertical arc takes Size.y.
			ArcHorizontalMover.Size = new Vector2(Size.z, Size.x);
			ArcVerticalMover.Size = new Vector2(Size.z, Size.y);

			ArcHorizontalMover.Center = Center;
			ArcVerticalMover.Center = Center;
		}

		public void OnDrag(Vector2 delta)
		{
			ArcHorizontalMover.StopSpring();
			ArcVerticalMover.StopSpring();

			var prevX = _transform.localPosition.x - Center.x;

			// The horizontal mover starts from the origin, and its output is the start point for
			// the vertical mover, so the vertical step stacks on top of the horizontal one.
			var newPos1 = ArcHorizontalMover.CalculateMove(Vector3.zero, delta.x / DragDivideCoff);
			var newPos2 = ArcVerticalMover.CalculateMove(newPos1, delta.y / DragDivideCoff);

			// Keeps the X that moved farther from the previous offset, with ties going to newPos2;
			// for example, prevX 1, newPos1.x 1.2 and newPos2.x 0.9 give gaps of 0.2 and 0.1, so
			// 1.2 is kept.
			var newX = (Math.Abs(prevX - newPos1.x) > Math.Abs(prevX - newPos2.x)) ? newPos1.x : newPos2.x;
			var vec = new Vector3(newX, newPos2.y, newPos2.z);
			_transform.localPosition = Center + vec;
			// The last drag step is stored as momentum, which UpdateMomentumAndSpring uses once
			// the press ends.
			ArcHorizontalMover.Momentum = delta.x / DragDivideCoff;
			ArcVerticalMover.Momentum = delta.y / DragDivideCoff;
		}

		protected void OnPress(bool isPressed)
		{
			_isPressed = isPressed;
		}

		private void Update()
		{
			// The camera coasts only while released; while it is held, momentum is zeroed every
			// frame.
			if (!_isPressed)
			{
				UpdateMomentumAndSpring();
			}
			else
			{
				ArcHorizontalMover.Momentum = 0f;
				ArcVerticalMover.Momentum = 0f;
			}

			if (RotatePart > 0f)
			{
				var rot1 = CalculateRotate(ArcHorizontalMover, RotatePart);
				var rot2 = CalculateRotate(ArcVerticalMover, RotatePart);
				// Each CalculateRotate result already contains the default Euler angles, so rot1 -
				// rot2 cancels them and leaves (-verticalTilt, horizontalTilt, 0), which is then
				// added to the default once.
				transform.localRotation = Quaternion.Euler(_defRotation.eulerAngles + (rot1 - rot2));
			}
			else if (LookTarget && LookAtPart > 0.001f && IsOnPart(LookAtPart))
			{
				if (UseSmoothLookAt)
				{
					SmoothLookAt();
				}
				else
				{
					_transform.LookAt(LookTarget.transform);
				}
			}
		}

		private void UpdateMomentumAndSpring()
		{
			var prevX = _transform.localPosition.x - Center.x;

			var newPos1 = ArcHorizontalMover.UpdateMomentumAndSpring(Vector3.zero, Time.deltaTime);
			var newPos2 = ArcVerticalMover.UpdateMomentumAndSpring(newPos1, Time.deltaTime);

			var newX = (Math.Abs(prevX - newPos1.x) > Math.Abs(prevX - newPos2.x)) ? newPos1.x : newPos2.x;
			var vec = new Vector3(newX, newPos2.y, newPos2.z);
			_transform.localPosition = Center + vec;
		}

		private Vector3 CalculateRotate(ArcMover arc, float part)
		{
			// The gates sit part/2 in from each end; with MinAngle 0, MaxAngle 90 and part 0.25,
			// gateMin is 11.25 and gateMax is 78.75.
			var gateMin = Mathf.Lerp(arc.MinAngle, arc.MaxAngle, part / 2);
			var gateMax = Mathf.Lerp(arc.MinAngle, arc.MaxAngle, 1 - part / 2);

			var mul = 0f;
			if (arc.CurAngle < gateMin)
			{
				// The denominator is negative, so below gateMin mul runs from 0 at the gate to -1
				// at MinAngle; with the numbers above, CurAngle 0 gives 11.25 / -11.25 = -1. Above
				// gateMax, mul runs from 0 up to 1 at MaxAngle.
				mul = (gateMin - arc.CurAngle) / (arc.MinAngle - gateMin);
			}
			else if (arc.CurAngle > gateMax)
			{
				mul = (arc.CurAngle - gateMax) / (arc.MaxAngle - gateMax);
			}

			if (Mathf.Abs(mul) < 0.001f)
			{
				return _defRotation.eulerAngles;
			}
			
			var rot = arc.RotateAngle * mul;
			var prevRot = _defRotation.eulerAngles;
			// Horizontal tilt goes onto yaw (y); vertical tilt goes onto pitch (x).
			return arc.IsHorizontal ? new Vector3(prevRot.x, prevRot.y + rot, prevRot.z) : new Vector3(prevRot.x + rot, prevRot.y, prevRot.z);
		}

		private bool IsOnPart(float part)
		{
			return IsOnPart(ArcHorizontalMover, part) || IsOnPart(ArcVerticalMover, part);
		}

		private static bool IsOnPart(ArcMover arc, float part)
		{
			var gateMin = Mathf.Lerp(arc.MinAngle, arc.MaxAngle, part / 2);
			var gateMax = Mathf.Lerp(arc.MinAngle, arc.MaxAngle, 1 - part / 2);
			// Uses the same gates as CalculateRotate; the comparisons are strict, so an angle
			// exactly on a gate counts as the middle.
			return arc.CurAngle < gateMin || arc.CurAngle > gateMax;
		}

		private void SmoothLookAt()
		{
			var dir = LookTarget.transform.position - transform.position;
			var newRot = Quaternion.LookRotation(dir, Vector3.up);

			// The interpolation factor is Smooth * deltaTime, so at 1.5 and 60 frames per second
			// each frame covers about 0.025 of the remaining turn in world rotation.
			_transform.rotation = Quaternion.Lerp(transform.rotation, newRot, Smooth * Time.deltaTime);
		}

		private Vector3 GetCameraPosition()
		{
			// Unlike the drag paths, prevX here is the raw local X, not an offset from Center.
			var prevX = transform.localPosition.x;

			// Each mover is given half of its Size and its StartAngle, and the vertical arc again
			// starts from the horizontal result.
			var pos1 = ArcHorizontalMover.GetPosition(Vector3.zero, ArcHorizontalMover.Size * 0.5f, ArcHorizontalMover.StartAngle);
			var pos2 = ArcVerticalMover.GetPosition(pos1, ArcVerticalMover.Size * 0.5f, ArcVerticalMover.StartAngle);

			var newX = (Math.Abs(prevX - pos1.x) > Math.Abs(prevX - pos2.x)) ? pos1.x : pos2.x;
			var vec = new Vector3(newX, pos2.y, pos2.z);
			return Center + vec;

		}
	}
}
