/*
 * Base for components that react to a camera reached through a provider that the subclass
 * supplies. Start registers with the provider and at once pushes the current zoom and rotation, so
 * the client starts in sync, and OnDestroy unregisters. Subclasses override the
 * HandleCameraChanges overloads, which do nothing by default.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Camera
{
    public abstract class CameraClient : MonoBehaviour
    {
        protected Transform _targetTransform;

        protected abstract UniversalCameraProvider GetProvider();

        protected virtual void Awake()
        {
            _targetTransform = transform;
        }

        protected virtual void Start()
        {
            var provider = GetProvider();
            // If any of these is missing, the client is never registered and gets no initial
            // values.
            if (provider == null || provider.Camera == null || provider.CameraTransform == null)
            {
                return;
            }

            provider.AddClient(this);
            HandleCameraChanges(provider.Camera.ZoomValue01());
            HandleCameraChanges(provider.CameraTransform.rotation);
        }

        protected virtual void OnDestroy()
        {
            var provider = GetProvider();
            if (provider == null)
            {
                return;
            }

            provider.RemoveClient(this);
        }

        public virtual void HandleCameraChanges(float zoom)
        {
        }

        public virtual void HandleCameraChanges(Quaternion rotation)
        {
        }
    }
}
