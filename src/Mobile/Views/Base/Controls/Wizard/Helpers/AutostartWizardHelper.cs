/*
 * Closes the open forms through AppViewModel.Forms whenever the wizard manager's active wizard is
 * one of the listed IDs. On enable it passes Subscribe to TryGetManagerInstance, and calls
 * Subscribe directly when an instance comes back. On disable it detaches the handler only if the
 * manager still exists.
 */
namespace Assets.Mobile.Views.Base.Controls.Wizard.Helpers
{
    using System.Collections.Generic;
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common.Misc;
    using Assets.Mobile.Views.Base.Controls.Wizard;

    using UnityEngine;

    public class AutostartWizardHelper : MonoBehaviour
    {
        [WizardEnumsHelpers.WizardIdAsInt]
        public List<int> Wizards;

        protected void OnEnable()
        {
            var instance = WizardManager.TryGetManagerInstance(this.Subscribe);

            if (instance != null)
            {
                this.Subscribe();
            }
        }

        protected void OnDisable()
        {
            if (SingletonBehavior<WizardManager>.Instance != null)
                SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged -= this.CheckActiveWizard;
        }

        private void Subscribe()
        {
            SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged += this.CheckActiveWizard;
            // Checks at once, so a wizard that was already active before subscribing is handled
            // without waiting for a change event.
            this.CheckActiveWizard();
        }
        
        private void CheckActiveWizard()
        {
            if (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard)
                return;

            if (this.Wizards.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardId))
            {
                AppViewModel.Forms.CloseSync();
            }
        }
    }
}
