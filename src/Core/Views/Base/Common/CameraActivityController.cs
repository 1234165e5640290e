/*
 * Enables or disables the Camera on the same object to follow an ActivitySubscriber's enable and
 * disable events, optionally inverted. Awake sets the initial state from StartActivityState,
 * without applying Invert. The handlers are added in OnEnable and removed in OnDisable, so a
 * disabled controller no longer reacts to the donor.
 */
using Assets.Core.Dependencies.Utility;

using UnityEngine;
namespace Assets.Core.Views.Base.Common
{
    [RequireComponent(typeof(Camera))]
    public class CameraActivityController : MonoBehaviour
    {
        public ActivitySubscriber ActivityDonor;
        public bool Invert;
        public bool StartActivityState;

        private Camera _camera;

        #region native

        public void OnEnable()
        {
            if (!_camera)
            {
                _camera = GetComponent<Camera>();
            }
            // With no donor assigned, the camera keeps whatever state it last had.
            if (ActivityDonor)
            {
                ActivityDonor.OnEnabled += OnDonorEnabled;
                ActivityDonor.OnDisabled += OnDonorDisabled;
            }
        }

        public void OnDisable()
        {
            if (ActivityDonor)
            {
                ActivityDonor.OnEnabled -= OnDonorEnabled;
                ActivityDonor.OnDisabled -= OnDonorDisabled;
            }
        }

        #endregion

        public void Awake()
        {
            _camera = GetComponent<Camera>();
            if (_camera)
            {
                _camera.enabled = StartActivityState;
            }
        }

        private void OnDonorEnabled()
        {
            SetActivity(true);
        }

        private void OnDonorDisabled()
        {
            SetActivity(false);
        }
        protected virtual void SetActivity(bool activity)
        {
            if (_camera)
            {
                // XOR applies Invert. With Invert true, an enabled donor disables the camera, and
                // a disabled donor enables it.
                _camera.enabled = activity ^ Invert;
            }
        }
    }
}
