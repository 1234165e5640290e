/*
 * Scales the top and bottom anchors of a sector widget by the camera zoom, then keeps the
 * draggable camera inside the resized widget. Start uses the camera's orthographic size as the
 * first zoom value.
 */
using System;
using Assets.Core.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Sector
{
	public class SectorCameraDynamicConstrain : MonoBehaviour,  ICameraZoomListener
	{
		public UIWidget TargetWidget;
		public UIDraggableCamera TargetCamera;

		public int TopConstrain = 300;
		public int BottomConstrain = -300;

		private float _prevCameraZoom = 1f;
		public Vector2 SectorSize
		{
			get
			{
				return new Vector2(TargetWidget.width, TargetWidget.height);
			}
		}

		protected void Start()
		{
			if (TargetCamera != null)
			{
				_prevCameraZoom = TargetCamera.GetComponent<Camera>().orthographicSize;
			    UpdateWidgetAnchors(_prevCameraZoom);
			}

		}

		public void OnCameraZoomed(ICameraZoom targetZoom)
		{
			// Zoom changes smaller than 0.0001 are ignored, so float noise does not trigger
			// re-anchoring.
			if (targetZoom == null || Math.Abs(_prevCameraZoom - targetZoom.GetZoom()) < 0.0001f)
			{
				return;
			}
			
			_prevCameraZoom = targetZoom.GetZoom();
			UpdateWidgetAnchors(targetZoom.GetZoom());
		}

		protected void UpdateWidgetAnchors(float scale)
		{
			if (TargetWidget == null)
			{
				return;
			}

			// With scale 1.5 and the default constraints, bottom becomes -450 and top becomes 450;
			// the cast truncates toward zero.
			TargetWidget.bottomAnchor.absolute = (int) (BottomConstrain*scale);
			TargetWidget.topAnchor.absolute = (int) (TopConstrain*scale);
			if (TargetCamera != null)
			{
				TargetCamera.ConstrainToBounds(true);
			}
		}
	}
}
