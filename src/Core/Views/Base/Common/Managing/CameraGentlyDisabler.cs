/*
 * Lets a camera be switched off by disabling only the Camera component, leaving its GameObject
 * active.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    [RequireComponent(typeof(Camera))]
    public class CameraGentlyDisabler : MonoBehaviour, IGentlyDisabler
    {
        private Camera _camera;

        public bool GentlyDisabled { get; private set; }

        /// <summary>
        /// The Camera is cached on the first enable. Until then EnableGently and DisableGently do
        /// nothing and GentlyDisabled keeps its old value.
        /// </summary>
        public void OnEnable()
        {
            if (!_camera)
            {
                _camera = gameObject.GetComponent<Camera>();
            }
        }

        public void EnableGently()
        {
            if (_camera)
            {
                _camera.enabled = true;
                GentlyDisabled = false;
            }
        }

        public void DisableGently()
        {
            if (_camera)
            {
                _camera.enabled = false;
                GentlyDisabled = true;
            }
        }
    }
}
