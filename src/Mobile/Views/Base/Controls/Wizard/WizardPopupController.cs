/*
 * Keeps the object it sits on lined up with the forms-layer camera, but only when form animation
 * is enabled in the app settings. On enable it finds that camera and its AnimationFormController
 * and subscribes to MovingCompleted. After each completed move, the object goes to the camera's
 * position while a forms chain is open, and to the world origin otherwise. OnDisable unsubscribes
 * and OnDestroy drops both cached references.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard
{
    public class WizardPopupController : MonoBehaviour
    {
        #region Inspector Members

        public Popups.WizardPopup Popup;

        #endregion

        #region Private Members

        private AnimationFormController _cameraController;
        private Camera _formCamera;

        #endregion

        #region Unity Events

        protected void OnEnable()
        {
            if (!AppView.Instance.Settings.EnableFormAnimation)
            {
                return;
            }

            _formCamera = AppViewModel.Layers.GetLayerCamera(Core.ViewModel.Common.Navigation.LayerId.Forms);

            if (_formCamera == null)
            {
                return;
            }

            _cameraController = _formCamera.GetComponent<AnimationFormController>();

            if (_cameraController == null)
            {
                return;
            }

            _cameraController.MovingCompleted += ChangePosition;
        }

        protected void OnDisable()
        {
            // Unlike OnEnable, this also checks for a null AppView.Instance. When the setting is
            // off, OnEnable subscribed nothing, so there is nothing to remove.
            if (AppView.Instance == null || !AppView.Instance.Settings.EnableFormAnimation)
            {
                return;
            }

            if (_cameraController != null)
            {
                _cameraController.MovingCompleted -= ChangePosition;
            }
        }

        protected void OnDestroy()
        {
            _formCamera = null;
            _cameraController = null;
        }

        #endregion

        #region Private Methods

        private void ChangePosition()
        {
            if (_formCamera != null)
            {
                // The cast reads FormsChainOpened's value; with no chain open, the object is reset
                // to Vector3.zero.
                var position =
                    (bool)AppViewModel.Forms.FormsChainOpened ? _formCamera.transform.position : Vector3.zero;

                transform.position = position;
            }
        }

        #endregion
    }
}
