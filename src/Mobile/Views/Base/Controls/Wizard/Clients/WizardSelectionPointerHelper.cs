/*
 * Enables or disables a Behaviour depending on the wizard step. It is disabled only on steps
 * outside RunOnSteps while a wizard is active; otherwise, and on disable, it is enabled.
 */
using System;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardSelectionPointerHelper : WizardStepClient
    {
        public Behaviour Component;

        protected override void HandleWrongStep()
        {
            Apply(false);
        }

        protected override void OnDisabled()
        {
            Apply(true);
        }

        protected override void ProcessIfNoWizards()
        {
            Apply(true);
        }

        protected override void RunImplementation(Action callback)
        {
            Apply(true);
        }

        protected void Apply(bool value)
        {
            // Expects the manager instance to exist. With no active wizard the component is always
            // enabled, so it is never left switched off after the wizard ends.
            if (!WizardManager.Instance.HasActiveWizard)
            {
                value = true;
            }
            if (Component != null)
            {
                Component.enabled = value;
            }
        }
    }
}
