using Assets.Core.Views.Base.Common.Cameras;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Cameras
{
	/// <summary>
	/// NGUI based camera zoom script.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class CameraZoom : MonoBehaviour, ICameraZoom
	{
		#region Fields

		/// <summary>
		/// Reference to the drag script (if any).
		/// It will be notified of bounds change events.
		/// </summary>
		public UIDraggableCamera DragToUpdate;

		/// <summary>
		/// Specifies the GameObject to broadcast events to.
		/// Should be your root or the panel itself.
		/// If not set, it will be assumed to be this GameObject.
		/// </summary>
		public GameObject RootForBroadcasting;

		/// <summary>
		/// Whether to include inactive child objects when broadcasting.
		/// </summary>
		public bool IncludeInactiveOnEnable;

		/// <summary>
		/// Current zoom value
		/// </summary>
		public float Zoom = 1f;

		/// <summary>
		/// Min zoom value
		/// </summary>
		public float MinZoom = 1f;

		/// <summary>
		/// Max zoom value
		/// </summary>
		public float MaxZoom = 2f;

		/// <summary>
		///  Touch sensitivity
		/// </summary>
		public float TouchZoomSens = 0.1f;

		/// <summary>
		/// Mouse wheel sensitivity
		/// </summary>
		public float MouseWheelSens = 0.4f;

		/// <summary>
		/// True if you need to change Scale property of camera object to achieve zooming effect
		/// </summary>
		public bool ChangeScale = true;

		/// <summary>
		/// Instance of camera component
		/// </summary>
		private Camera _camera;

		/// <summary>
		/// Did the script processed the Start() method.
		/// </summary>
		private bool _started;

		/// <summary>
		/// Temp cache in order to not allocate memory on each event broadcast.
		/// </summary>
		private readonly List<ICameraZoomListener> _listeners = new List<ICameraZoomListener>();

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets or sets the current zoom.
		/// </summary>
		/// <value>The current zoom.</value>
		private float CurrentCameraZoom
		{
			// Zoom is stored as orthographicSize or fieldOfView, so its units depend on the
			// camera's projection.
			get { return _camera.orthographic ? _camera.orthographicSize : _camera.fieldOfView; }
			set
			{
				if (GetComponent<Camera>().orthographic)
				{
					_camera.orthographicSize = value;
				}
				else
				{
					GetComponent<Camera>().fieldOfView = value;
				}
			}
		}

		#endregion Properties

		#region ICameraZoom

		/// <summary>
		/// Returns current zoom value.
		/// </summary>
		/// <returns></returns>
		public float GetZoom()
		{
			return Zoom;
		}

		/// <summary>
		/// Gets minimal visibility range.
		/// </summary>
		/// <returns></returns>
		public float GetMinZoom()
		{
			return MinZoom;
		}

		/// <summary>
		/// Gets maximum visibility range.
		/// </summary>
		/// <returns></returns>
		public float GetMaxZoom()
		{
			return MaxZoom;
		}

		/// <summary>
		/// Returns a transform object of the parent.
		/// </summary>
		/// <returns></returns>
		public Transform GetTransform()
		{
			return transform;
		}

		#endregion ICameraZoom

		#region Implementation

		// methods sorted in the order of their being called.

		/// <summary>
		/// Caches basic variables.
		/// </summary>
		protected void Awake()
		{
			_camera = GetComponent<Camera>();
			if (_camera == null)
			{
				throw new InvalidOperationException("Cannot init CameraZoom: no Camera component");
			}
			// Starts from the camera's own size, not the Zoom value from the inspector. It may lie
			// outside MinZoom and MaxZoom until the first change.
			Zoom = CurrentCameraZoom;
		}

		protected void OnEnable()
		{
			// Skipped before Start so listeners are not notified twice on the first enable.
			if (_started)
				BroadcastEvent(IncludeInactiveOnEnable);
		}

		protected void Start()
		{
			if (DragToUpdate != null)
			{
				// The drag bounds are constrained at startup, as on every zoom change, so the view
				// starts inside them.
				DragToUpdate.ConstrainToBounds(true);
			}
			_started = true;
			BroadcastEvent(false);
		}

		protected void Update()
		{
			if (Input.touchCount == 2)
			{
				var touch1 = Input.GetTouch(0);
				var touch2 = Input.GetTouch(1);

				var newVector = touch1.position - touch2.position;
				// Finger distance from the previous frame, rebuilt from each touch's delta.
				var prevVector = (touch1.position - touch1.deltaPosition) - (touch2.position - touch2.deltaPosition);

				var differ = newVector.magnitude - prevVector.magnitude;
				// The pinch delta is scaled by frame time as well as TouchZoomSens. Spreading 100
				// px at 0.02 s per frame changes Zoom by 100 × 0.02 × 0.1 = 0.2. Spreading the
				// fingers lowers the value, which narrows the view.
				var diff = (differ) * Time.deltaTime;

				var newZoom = Zoom - diff * TouchZoomSens;

				PerformZoomChange(newZoom);
			}
		}

		#endregion Implementation

		#region Public methods

		/// <summary>
		/// Performs zoom change and updates listeners.
		/// </summary>
		public void PerformZoomChange(float newZoom)
		{
			// Changes under 0.001 are ignored, so listeners are not flooded on still frames.
			if (Math.Abs(Zoom - newZoom) < 0.001)
				return;

			Zoom = Mathf.Clamp(newZoom, MinZoom, MaxZoom);
			CurrentCameraZoom = Zoom;
			if (ChangeScale)
			{
				// Scaling by Zoom keeps child widgets the same size on screen while the
				// orthographic size changes.
				transform.localScale = new Vector3(Zoom, Zoom, 1);
			}
			if (DragToUpdate != null)
			{
				DragToUpdate.ConstrainToBounds(true);
			}
			BroadcastEvent(false);
		}

		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Broadcasts the event.
		/// </summary>
		/// <param name="includeInactive">Include inactive objects.</param>
		private void BroadcastEvent(bool includeInactive)
		{
			SendMessageToRoot(RootForBroadcasting, includeInactive);
		}

		/// <summary>
		/// Sends events to listener objects.
		/// </summary>
		/// <param name="root">Root object for broadcasting.</param>
		/// <param name="includeInactive">include inactive objects.</param>
		public void SendMessageToRoot(GameObject root, bool includeInactive)
		{
			var go = root ? root : gameObject;

			// The reused list avoids an allocation on every broadcast.
			_listeners.Clear();
			go.GetComponentsInChildren(includeInactive, _listeners);
			foreach (var t in _listeners)
			{
				// t.Equals(null) catches destroyed Unity components that are still seen through
				// the interface.
				if (t == null || t.Equals(null))
					continue;
				t.OnCameraZoomed(this);
			}
		}

		#endregion Private methods
	}
}
