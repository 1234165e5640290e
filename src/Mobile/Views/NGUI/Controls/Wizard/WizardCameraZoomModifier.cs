/*
 * When its wizard step runs, zooms the assigned CameraZoom to ZoomValue. If no component is
 * assigned, or the assigned one has been destroyed, the step does nothing.
 */
using System;
using Assets.Core;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.Wizard
{
    public class WizardCameraZoomModifier : WizardStepClient
	{
        public float ZoomValue;

        public CameraZoom ZoomComponent;

        protected override void RunImplementation(Action callback)
        {
            if (ZoomComponent)
                ZoomComponent.PerformZoomChange(ZoomValue);
        }
    }
}
