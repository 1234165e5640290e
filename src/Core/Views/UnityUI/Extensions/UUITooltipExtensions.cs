/*
 * Places a tooltip and its arrow above a target UI element, which may sit on a different canvas
 * with a different camera. SetPositions is a coroutine. It checks that all four transforms exist,
 * calls PreSetPositions, then waits one frame end. It maps the target's position to screen space
 * through the target canvas camera, and back to world space through the container canvas camera.
 * It then moves the arrow to the target's top centre in local space. Last, GetTooltipPosition
 * places the tooltip body so that it stays inside the container.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions
{
	public static class UUITooltipExtensions
	{
		public interface IUUITooltip : Core.Views.Base.Common.ITooltip
		{
			RectTransform MainContainerTransform { get; }
			RectTransform TooltipTransform { get; }
			RectTransform ArrowTransform { get; }
			RectTransform TargetTransform { get; }
			void PreSetPositions();
		}

		public static IEnumerator SetPositions(this IUUITooltip tooltip)
		{
			// If any transform is missing, the coroutine ends before PreSetPositions runs.
			if (tooltip == null || !tooltip.IsAvailableFields())
				yield break;
			tooltip.PreSetPositions();
			yield return new WaitForEndOfFrame(); // nessesary for constructing tooltip
			var targetCamera = GetCamera(tooltip.TargetTransform);
			// A null camera, as on a canvas with no world camera, makes screen and world
			// coordinates the same, so the raw position is used.
			var screenPoint = targetCamera != null ? targetCamera.WorldToScreenPoint(tooltip.TargetTransform.position) : tooltip.TargetTransform.position;
			var tooltipCamera = GetCamera(tooltip.MainContainerTransform);
			var worldPoint = tooltipCamera != null ? tooltipCamera.ScreenToWorldPoint(screenPoint) : screenPoint;

			tooltip.TooltipTransform.position = worldPoint;
			tooltip.ArrowTransform.position = worldPoint;

			// This moves the arrow from the target's pivot to the target's top centre. For a
			// 100x40 target with pivot (0.5, 0.5): -(50, 20) + (50, 40) = (0, 20).
			var localPosition = tooltip.ArrowTransform.localPosition - GetPivotOffset(tooltip.TargetTransform) + GetOffset(tooltip.TargetTransform);
			localPosition.z = 0f;
			tooltip.ArrowTransform.localPosition = localPosition;
			tooltip.TooltipTransform.localPosition = GetTooltipPosition(tooltip, localPosition);
		}

		public static bool IsAvailableFields(this IUUITooltip tooltip)
		{
			return
				tooltip != null &&
				tooltip.MainContainerTransform != null &&
				tooltip.TooltipTransform != null &&
				tooltip.ArrowTransform != null &&
				tooltip.TargetTransform != null;
		}

		/// <summary>
		/// Walks up the parents to the nearest Canvas and returns that canvas's worldCamera. It
		/// returns null when no ancestor has a Canvas.
		/// </summary>
		private static Camera GetCamera(Transform t)
		{
			if (t == null)
				return null;
			var c = t.GetComponent<Canvas>();
			if (c != null)
				return c.worldCamera;
			if (t.parent == null)
				return null;
			return GetCamera(t.parent);
		}

		private static Vector3 GetPivotOffset(RectTransform rectTransform)
		{
			var pivot = rectTransform.pivot;
			var rect = rectTransform.rect;
			return Vector3.Scale(new Vector3(pivot.x, pivot.y), new Vector3(rect.width, rect.height));
		}

		private static Vector3 GetOffset(RectTransform rectTransform)
		{
			var rect = rectTransform.rect;
			return Vector3.Scale(new Vector3(.5f, 1f), new Vector3(rect.width, rect.height));
		}

		/// <summary>
		/// If the arrow's distance from the container's centre, plus half the arrow's width, fits
		/// within half the tooltip's width, the tooltip is centred in the container. Otherwise it
		/// is clamped to stay inside the container. Example: container 800, tooltip 300, arrow 20
		/// wide at x = 700 gives |700-400| + 10 = 310 &gt; 150. Then 700 + 150 = 850 &gt; 800, so x
		/// = 650.
		/// </summary>
		private static Vector2 GetTooltipPosition(IUUITooltip tooltip, Vector2 position)
		{
			if (tooltip == null || !tooltip.IsAvailableFields())
				return Vector2.zero;

			var width = tooltip.TooltipTransform.rect.width;
			var widthHalf = width / 2f;
			var containerWidth = tooltip.MainContainerTransform.rect.width;
			var arrowLocalPosition = tooltip.ArrowTransform.localPosition.x;
			var centerPosition = containerWidth / 2f;

			var arrowWidth = tooltip.ArrowTransform.rect.width / 2f;
			var contWidth = Mathf.Abs(arrowLocalPosition - centerPosition) + arrowWidth;
			if (contWidth <= widthHalf)
				return new Vector2(containerWidth / 2f, position.y);
			
			var x = position.x - widthHalf;
			if (x < 0)
				return new Vector2(position.x - x, position.y);
			x = position.x + widthHalf;
			if (x > containerWidth)
				return new Vector2(containerWidth - widthHalf, position.y);
			return position;
		}
	}
}
