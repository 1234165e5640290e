/*
 * After each camera drag, checks the current map position and, if either axis is beyond
 * MaxMapPosition in absolute value, tweens the camera back inside the limit.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls
{
	public class GlobalMapDragScrollView : DragHandler
	{
		public int MaxMapPosition = 100000;

		protected void OnEnable()
		{
			if (DragCamera != null)
			{
				DragCamera.OnCameraDragFinished += CameraDragFinished;
			}
		}

		protected void OnDisable()
		{
			if (DragCamera != null)
			{
				DragCamera.OnCameraDragFinished -= CameraDragFinished;
			}
		}

		public void CameraDragFinished()
		{
			var curPosition = SingletonBehavior<GlobalMapUtils>.Instance.CurrentController.CurrentPosition; 
			if (Mathf.Abs(curPosition.X) > MaxMapPosition || Mathf.Abs(curPosition.Y) > MaxMapPosition)
			{
				ConstrainToMaxPos(new Vector2(MaxMapPosition, MaxMapPosition), curPosition);
			}
		}

		/// <summary>
		/// Clamps each axis to the limit while keeping its sign, then converts the result to a
		/// scroll-view position for the camera tween. With a limit of 100000, (-150000, 20) becomes
		/// (-100000, 20).
		/// </summary>
		public void ConstrainToMaxPos(Vector2 maxPosition, MapPosStruct curPosition)
		{
			if (DragCamera == null)
			{
				return;
			}
			// Mathf.Sign returns 1 for zero, so a zero coordinate stays zero after clamping.
			var signX = Mathf.Sign(curPosition.X);
			var signY = Mathf.Sign(curPosition.Y);
			var destPos = new MapPosStruct((int)(Mathf.Min(Mathf.Abs(curPosition.X), maxPosition.x) * signX),
											(int)(Mathf.Min(Mathf.Abs(curPosition.Y), maxPosition.y) * signY));
			DragCamera.MoveCameraWithTweener(
				                                    SingletonBehavior<GlobalMapUtils>.Instance.CurrentController.MapPosToScrollViewPosVirtual(destPos)
				, null, false, 1);
		}
	}
}
