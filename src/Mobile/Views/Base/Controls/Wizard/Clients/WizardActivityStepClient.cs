/*
 * Turns a target on while one of its wizard steps is active, and off on other steps or when no
 * wizard is running. It either activates a GameObject or enables a Behaviour, and Invert flips the
 * result.
 */
using System;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardActivityStepClient : WizardStepClient
    {
        public GameObject Target;
        public Component Component;
        public bool Invert;

        protected override void HandleWrongStep()
        {
            Apply(false);
        }

        protected override void RunImplementation(Action callback)
        {
            Apply(true);
        }

        protected override void ProcessIfNoWizards()
        {
            Apply(false);
        }

        /// <summary>
        /// Target takes priority, and Component is used only when Target is unset. Example: with
        /// Invert on, Apply(true) calls SetActive(false).
        /// </summary>
        protected void Apply(bool value)
        {
            if (Target)
            {
                Target.SetActive(!Invert ? value : !value);
                return;
            }
            if (Component)
            {
                // Components that are not Behaviours have no enabled flag, so they fall through to
                // the warning.
                var component = Component as Behaviour;
                if (component != null)
                {
                    component.enabled = !Invert ? value : !value;
                    return;
                }
            }
            UnityEngine.Debug.LogWarning("WizardActivityStepClient. No activity target was set!", gameObject);
        }
    }
}
