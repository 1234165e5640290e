/*
 * Points a drag camera's bounds at this object's RectTransform when enabled, and resets the camera
 * through CameraToRectResizer on enable, on a change of the bound property, or when a
 * RectOnChangeNotifier reports a size change. Resets are dropped until the resizer has finished
 * Start.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Common.Layouts;
using System;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Cameras
{
	public class UUIDraggableCameraController : Binding
	{
		public UUIDragCamera DragCamera;
		public CameraToRectResizer CameraResizer;
		public RectOnChangeNotifier Notifier;

		public bool ResetPositionOnEnable;
		public bool UseBinding;

		private RectTransform _rectTransform;

		private Property _resetProperty;

		protected override void Bind()
		{
			// With UseBinding off, neither base binding nor the property subscription happens, and
			// Unbind skips both to match.
			if (!UseBinding)
			{
				return;
			}

			base.Bind();

			_resetProperty = FindProperty(Path);
			if (_resetProperty != null)
			{
				_resetProperty.OnChange += ResetCamera;
			}
		}

		protected override void Unbind()
		{
			if (!UseBinding)
			{
				return;
			}

			base.Unbind();

			if (_resetProperty != null)
			{
				_resetProperty.OnChange -= ResetCamera;
				_resetProperty = null;
			}
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			if (DragCamera == null)
			{
				throw new NullReferenceException($"{name}.UUIDraggableCameraController. DragCamera missing.");
			}

			_rectTransform = GetComponent<RectTransform>();
		}

		protected override void OnEnabled()
		{
			base.OnEnabled();

			DragCamera.RectForBounds = _rectTransform;

			if (ResetPositionOnEnable)
			{
				ResetCamera();
			}

			if (Notifier)
			{
				Notifier.Subscribe(ResetCamera);
			}
		}

		/// <summary>
		/// Only the notifier subscription is undone; RectForBounds stays set.
		/// </summary>
		protected void OnDisable()
		{
			if (Notifier)
			{
				Notifier.Unsubscribe(ResetCamera);
			}
		}

		public void ResetCamera()
		{
			// Before the resizer's Start completes, the reset is ignored.
			if (CameraResizer.Initialized)
			{
				CameraResizer.ResetExternally();
			}
		}
	}
}
