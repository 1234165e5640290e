/*
 * While exactly one touch is moving and no TargetView is set, adds the touch's per-frame screen
 * delta to the local position of TargetRectToDrag. Awake requires that rect to be assigned.
 */
using System;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
	/// <summary>
	/// Moves the target rect along with a single touch when no target view is set.
	/// </summary>
	public class RectTouchDragger : MonoBehaviour
	{
		#region Properties

		public UIPanel TargetView;
		public UIRect TargetRectToDrag;

		#endregion Properties

		#region Implementation

		#region MonoBehaviour messages

		protected void Awake()
		{
			if (TargetRectToDrag == null)
			{
				throw new ArgumentException("Cannot init ScrollSprite: TargetRectToDrag is missing.");
			}
		}

		protected void Update()
		{
			// Multi-touch input such as a pinch is ignored.
			if ( Input.touchCount != 1 )
			{
				return;
			}

			var touch = Input.touches[0];
			var touchDeltaPosition = touch.deltaPosition;
			if ( touchDeltaPosition == Vector2.zero )
			{
				return;
			}

			var pos = TargetRectToDrag.transform.localPosition;

			if (TargetView == null)
			{
				// The pixel delta is added straight to the local position with no scale
				// conversion, and z is kept.
				TargetRectToDrag.transform.localPosition = pos + new Vector3(touchDeltaPosition.x, touchDeltaPosition.y, 0);
				return;
			}
		}

		#endregion MonoBehaviour messages

		#endregion Implementation
	}
}
