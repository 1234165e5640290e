/*
 * Relays drag notifications from the assigned UniversalCamera2D to registered CameraClient
 * objects, passing each the camera's current rotation. Awake caches the camera's transform and
 * subscribes HandleCameraChanges to OnCameraDrag. Destroy clears the client list and unsubscribes.
 * Clients join and leave through AddClient and RemoveClient.
 */
namespace Assets.Core.Views.UnityUI.Common.Camera
{
    using System.Collections.Generic;
    using UnityEngine;

    public class UniversalCameraProvider2D : MonoBehaviour
    {
        [SerializeField]
        protected UniversalCamera2D UniversalCamera;
        /// <summary>
        /// Cached in Awake only when a camera is assigned, and read on every drag event.
        /// </summary>
        private Transform _cameraTransform;
        private readonly List<CameraClient> _clients = new List<CameraClient>();

        protected void Awake()
        {
            if (UniversalCamera != null)
            {
                _cameraTransform = UniversalCamera.transform;
            }

            Camera.OnCameraDrag += HandleCameraChanges;
        }

        protected void Destroy()
        {
            _clients.Clear();
            if (Camera == null)
            {
                return;
            }

            Camera.OnCameraDrag -= HandleCameraChanges;
        }

        public UniversalCamera2D Camera
        {
            get { return UniversalCamera; }
        }

        public Transform CameraTransform
        {
            get { return _cameraTransform; }
        }

        /// <summary>
        /// Duplicates are not checked, so a client added twice is notified twice per drag.
        /// </summary>
        public void AddClient(CameraClient client)
        {
            _clients.Add(client);
        }

        public void RemoveClient(CameraClient client)
        {
            // List.Remove drops only the first matching entry; removing a client that was never
            // added does nothing.
            _clients.Remove(client);
        }

        /// <summary>
        /// The rotation is read once per event, and every client gets that same value, in
        /// registration order.
        /// </summary>
        private void HandleCameraChanges()
        {
            var cameraRotation = CameraTransform.rotation;
            for (var i = 0; i < _clients.Count; i++)
            {
                _clients[i].HandleCameraChanges(cameraRotation);
            }
        }
    }
}
