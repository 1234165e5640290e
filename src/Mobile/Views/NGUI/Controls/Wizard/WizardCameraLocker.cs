/*
 * Switches off the chosen camera zoom and drag components while a wizard step runs. It switches
 * them back on when the client is disabled or when no wizards remain.
 */
using System;
using Assets.Core;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.Wizard
{
    public class WizardCameraLocker : WizardStepClient
	{
        public bool LockZoom;

        public CameraZoom ZoomComponent;

        public bool LockDrag;

        public DraggableCamera DragComponent;

        protected override void OnDisabled ()
        {
            SetComponentsState(true);
        }

        protected override void RunImplementation(Action callback)
        {
            SetComponentsState(false);
        }

        protected override void ProcessIfNoWizards()
        {
            SetComponentsState(true);
        }

        /// <summary>
        /// Only components whose lock flag is set and that are assigned are touched. Any others
        /// keep whatever enabled state they had.
        /// </summary>
        private void SetComponentsState(bool isEnabled)
        {
            if (LockZoom && ZoomComponent != null)
                ZoomComponent.enabled = isEnabled;

            if (LockDrag && DragComponent != null)
                DragComponent.enabled = isEnabled;
        }
    }
}
