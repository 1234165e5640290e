/*
 * Rotates a preview model around Y by horizontal drags and slides a mask twice the width of the
 * scroll rect by the same pixel delta. Layout passes cache the scroll rect's world corners, and
 * MoveMask compares against them, so a layout must run before the first drag.
 */
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls
{
	public class PreviewRotationController : UIBehaviour, IDragHandler, ILayoutController, IEventSystemHandler, ILayoutGroup, ILayoutSelfController
	{
		public RectTransform Left;
		public RectTransform Right;
		public RectTransform Mask;
		public Transform RotationTarget;
		public RectTransform ScrollRect;

		[Header("Rotation limit")]
		[Range(0, 360)]
		public float MinAngle;
		[Range(0, 360)]
		public float MaxAngle = 360f;

		[Range(0.1f, 2)]
		public float RotationRate = 0.5f;

		private readonly Vector3[] _scrollRectCorners = new Vector3[4];

		/// <summary>
		/// A drag of 10 px at a RotationRate of 0.5 turns the model 5 degrees, which is then
		/// clamped to the range from MinAngle to MaxAngle.
		/// </summary>
		public void OnDrag(PointerEventData eventData)
		{
			Vector3 newAngle = RotationTarget.localEulerAngles
				+ new Vector3(0, eventData.delta.x * RotationRate, 0);

			newAngle.y = MathHelper.ClampAngle(newAngle.y, MinAngle, MaxAngle);
			RotationTarget.localEulerAngles = newAngle;

			MoveMask(eventData.delta.x);
		}

		public void SetLayoutHorizontal()
		{
			SetParameters();
		}

		public void SetLayoutVertical()
		{
			SetParameters();
		}

		/// <summary>
		/// Missing references are only logged, and the component stays enabled.
		/// </summary>
		protected override void Awake()
		{
			if (!Left || !Right)
			{
				Debug.LogError("PreviewSliderController. Missing Left or Right rect.");
				return;
			}

			if (!Mask)
			{
				Debug.LogError("PreviewSliderController. Missing Mask rect.");
				return;
			}

			if (!RotationTarget)
			{
				Debug.LogError("PreviewSliderController. RotationTarget required.");
			}
		}

		private void SetParameters()
		{
			ScrollRect.GetWorldCorners(_scrollRectCorners);
			Mask.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ScrollRect.rect.width * 2);
		}

		/// <summary>
		/// Corner 0 is bottom-left and corner 3 is bottom-right. If an edge of the mask crosses
		/// into the scroll rect, x snaps to its limit. For example, width 200 with pivot 0.5 snaps
		/// to -100 or +100. Left and Right then take the negative of the mask's x.
		/// </summary>
		private void MoveMask(float delta)
		{
			Vector3[] corners = new Vector3[4];

			Vector3 pos = Mask.localPosition;
			pos.x += delta;
			Mask.localPosition = pos;

			Mask.GetWorldCorners(corners);

			if (corners[0].x > _scrollRectCorners[0].x)
			{
				pos.x = -ScrollRect.rect.width * ScrollRect.pivot.x;
			}

			if (corners[3].x < _scrollRectCorners[3].x)
			{
				pos.x = ScrollRect.rect.width * ScrollRect.pivot.x;
			}

			Mask.localPosition = pos;

			Vector3 leftPos = Left.localPosition;
			Vector3 rightPos = Right.localPosition;

			leftPos.x = -Mask.localPosition.x;
			rightPos.x = -Mask.localPosition.x;

			Left.localPosition = leftPos;
			Right.localPosition = rightPos;
		}
	}
}
