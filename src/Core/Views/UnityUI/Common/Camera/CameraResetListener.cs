/*
 * Snapshots a 3D camera's pivot position, pivot rotation and zoom in Awake and restores them
 * through ResetCamera. The reset runs whenever a form of the configured FormType changes state,
 * and also on enable when UpdateOnEnable is set. Awake runs before OnEnable, so the snapshot
 * exists by the first reset.
 */
using UnityEngine;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common.Bindings.Commands;


namespace Assets.Core.Views.UnityUI.Common.Camera
{
    [RequireComponent(typeof(UniversalCamera3D))]
    public class CameraResetListener : MonoBehaviour
    {
        public FormType FormType;
        public UniversalCamera3D Target;
        public bool UpdateOnEnable;

        private Vector3 _targetRotation;
        private Vector3 _targetPosition;
        private float _targetZoom;

        protected void Awake()
        {
            if (Target == null)
            {
                Target = GetComponent<UniversalCamera3D>();
            }

            AppViewModel.Forms.OnFormStateChanged += FormStateChanged;
            _targetRotation = Target.RotationPoint.eulerAngles;
            _targetPosition = Target.RotationPoint.position;
            // The zoom is taken as the camera's local z offset from its parent.
            _targetZoom = Target.transform.localPosition.z;
        }

        protected void OnEnable()
        {
            if (UpdateOnEnable)
            {
                ResetCamera();
            }
        }

        private void FormStateChanged(IFormState state)
        {
            // Any state change for the matching type triggers a reset, not just opening the form.
            if (state.Type == FormType)
            {
                ResetCamera();
            }
        }

        public void ResetCamera()
        {
            if (Target == null)
            {
                return;
            }

            Target.SetPosition(_targetPosition);
            Target.SetRotation(_targetRotation);
            Target.SetZoom(_targetZoom);
        }
    }
}
