using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    /// <summary>
    /// Base for controllers that move the viewport rect of a camera, by default the Camera on this
    /// object.
    /// </summary>
    public abstract class BaseCameraViewportController : MonoBehaviour
    {
        public Camera CurrentCamera;

        /// <summary>
        /// The camera's world x and y; setting it keeps z.
        /// </summary>
        protected Vector2 CameraPosition
        {
            get { return CurrentCamera.transform.position; }
            set
            {
                var cameraTransform = CurrentCamera.transform;
                cameraTransform.position = new Vector3(value.x, value.y, cameraTransform.position.z);
            }
        }

        protected void Awake()
        {
            if (CurrentCamera == null)
            {
                CurrentCamera = GetComponent<Camera>();
            }
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Places a full-size viewport at (x, y) in viewport units, so y = -1 shows nothing and
        /// y = 0 the whole view.
        /// </summary>
        protected void ChangeViewportRect(float x, float y)
        {
            CurrentCamera.rect = new Rect(x, y, 1f, 1f);
        }
    }
}
