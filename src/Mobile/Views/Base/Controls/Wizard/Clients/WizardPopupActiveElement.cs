/*
 * Lets a click advance a wizard step, and only while that step is running. Running the step marks
 * it ready and, unless AllowOnlyClick is set, points the wizard popup at Target. One click then
 * advances the active step and clears the flag.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardPopupActiveElement : WizardStepClient
    {
        public GameObject Target;
        public bool AllowOnlyClick;
        public bool DenyClick;
        /// <summary>
        /// True from a step run until the click is used or the component is disabled; it stops
        /// stray or repeated clicks from advancing the wizard.
        /// </summary>
        protected bool TargetSet; 

        protected override void OnDisabled()
        {
            TargetSet = false;
        }

        protected void OnClick()
        {
            // DenyClick blocks advancing by click entirely, even while the step is running.
            if (DenyClick || !TargetSet)
            {
                return;
            }

            WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
            TargetSet = false;
        }

        protected override void RunImplementation(Action callback)
        {
            TargetSet = true;
            if (AllowOnlyClick)
            {
                return;
            }
            WizardPopup.SetTarget(Target, Vector3.zero, 1.0f);
        }
    }
}
