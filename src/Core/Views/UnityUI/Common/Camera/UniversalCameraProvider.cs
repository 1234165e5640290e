/*
 * Forwards camera motion to the registered clients. Drag and rotate events both hand every client
 * the camera transform's current rotation, and zoom events hand them the camera's ZoomValue01
 * result. The camera events are hooked in Awake and unhooked in OnDestroy, in both cases only when
 * a camera is assigned, and clients are called in the order they were added.
 */
namespace Assets.Core.Views.UnityUI.Common.Camera
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Hands the rotation and zoom of UniversalCamera to the registered camera clients whenever the
    /// camera moves.
    /// </summary>
    public class UniversalCameraProvider : MonoBehaviour
    {
        [SerializeField]
        protected UniversalCamera3D UniversalCamera;
        /// <summary>
        /// A client added twice is called twice per change, and one RemoveClient drops only its
        /// first entry.
        /// </summary>
        private readonly List<CameraClient> _clients = new List<CameraClient>();

        public UniversalCamera3D Camera
        {
            get { return UniversalCamera; }
        }

        public Transform CameraTransform
        {
            get { return UniversalCamera != null ? UniversalCamera.transform : null; }
        }

        protected void Awake()
        {
            // With no camera assigned nothing is hooked, so clients are never called.
            if (UniversalCamera == null)
            {
                return;
            }

            UniversalCamera.OnCameraDrag += HandleRotation;
            UniversalCamera.OnCameraRotate += HandleRotation;
            UniversalCamera.OnCameraZoom += HandleZoom;
        }

        protected void OnDestroy()
        {
            _clients.Clear();
            if (UniversalCamera == null)
            {
                return;
            }

            UniversalCamera.OnCameraDrag -= HandleRotation;
            UniversalCamera.OnCameraRotate -= HandleRotation;
            UniversalCamera.OnCameraZoom -= HandleZoom;
        }

        public void AddClient(CameraClient client)
        {
            _clients.Add(client);
        }

        public void RemoveClient(CameraClient client)
        {
            _clients.Remove(client);
        }

        private void HandleRotation()
        {
            var rotation = CameraTransform.rotation;
            for (var i = 0; i < _clients.Count; i++)
            {
                _clients[i].HandleCameraChanges(rotation);
            }
        }

        private void HandleZoom()
        {
            // Read once per event, so every client gets the same value.
            var zoom = UniversalCamera.ZoomValue01();
            for (var i = 0; i < _clients.Count; i++)
            {
                _clients[i].HandleCameraChanges(zoom);
            }
        }
    }
}
