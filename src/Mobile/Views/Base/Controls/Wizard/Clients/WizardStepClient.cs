/*
 * Runs step-specific behaviour whenever the wizard's active step changes. The active step id is
 * looked up in RunOnSteps, and its position is stored in ActiveStepIndex. A matching step calls
 * RunImplementation with a callback that advances the wizard through an explicit call for that
 * step. Steps not in the list go to HandleWrongStep. The default RunImplementation calls the
 * callback at once, so a plain client advances its step immediately.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardStepClient : WizardClient
    {
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public List<int> RunOnSteps;
        protected int ActiveStepIndex;

        protected sealed override void WizardChanged()
        {
            // An empty RunOnSteps turns the client off: no hook is called.
            if (RunOnSteps.Count == 0)
            {
                return;
            }
            if (WizardManager.Instance.HasActiveWizard == false || WizardManager.Instance.ActiveWizardStepId < 0)
            {
                // Called when no wizard is active or the step id is negative; the index lookup
                // below still runs afterwards.
                ProcessIfNoWizards();
            }

            // Position within RunOnSteps, or -1. Example: with RunOnSteps [5, 7] and active step
            // 7, the index is 1. Subclasses use it to pick per-step data.
            ActiveStepIndex = RunOnSteps.IndexOf(WizardManager.Instance.ActiveWizardStepId);
            if ( ActiveStepIndex < 0)
            {
                HandleWrongStep();
                return;
            }
            RunImplementation(OnRunFinished);
        }

        protected sealed override void Subscribe()
        {
            WizardManager.Instance.ActiveWizardStepsChanged += WizardChanged;
        }

        protected sealed override void Unsubscribe()
        {
            WizardManager.Instance.ActiveWizardStepsChanged -= WizardChanged;
        }

        protected virtual void HandleWrongStep()
        {
        }

        protected virtual void ProcessIfNoWizards()
        {
        }

        private void OnRunFinished()
        {
            WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
        }

        /// <summary>
        /// Overrides that never invoke the callback leave it to other code, such as a click
        /// handler, to advance the step.
        /// </summary>
        protected virtual void RunImplementation(Action callback)
        {
            callback();
        }
    }
}
