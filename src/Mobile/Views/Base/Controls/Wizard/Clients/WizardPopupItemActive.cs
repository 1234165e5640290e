/*
 * Shows Target while one of its wizard steps runs and hides it when this component is disabled.
 * Switching to another step does not hide it.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardPopupItemActive : WizardStepClient
    {
        public GameObject Target;

        protected override void RunImplementation(Action callback)
        {
            if (Target == null)
            {
                return;
            }
            Target.SetActive(true);
        }

        protected override void OnDisabled()
        {
            if (Target == null)
            {
                return;
            }
            Target.SetActive(false);
        }
    }
}
