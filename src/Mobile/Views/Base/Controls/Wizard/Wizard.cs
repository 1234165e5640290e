/*
 * Holds one wizard's ordered steps and its start, finish and cancel conditions, and tracks whether
 * it runs and which step is active. Methods that take a WizardManager.Event test it against a
 * condition or hand it to the active step. Starting sets Running and can activate the first list
 * entry; CheckSteps moves to the step Id the active step names; finishing or cancelling
 * deactivates and clears the active step. The forced entry points skip some of these checks. A
 * unique id built from the wizard Id and step Id identifies a step across wizards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard
{
    public class Wizard : MonoBehaviour
    {
        /// <summary>
        /// Multiplier that separates wizards in unique step ids: a step Id is added to Id times
        /// this value.
        /// </summary>
        public const int UniqueIdShift = 1000;

        public int Id;

        [SerializeField]
        public bool AffectedByUserSkip;

        [SerializeField, WizardEnumsHelpers.WizardIdAsInt]
        public List<int> WizardsWillCompleteBySkipCurrent;
        [SerializeField, WizardEnumsHelpers.WizardIdAsInt]
        public List<int> WizardsWillCompleteByFinishCurrent;

        [SerializeField] protected WizardCondition.Root StartCondition;
        [SerializeField] protected WizardCondition.Root FinishCondition;
        [SerializeField] protected WizardCondition.Root CancelCondition;

        [SerializeField] protected List<WizardStep> Steps;

        [SerializeField]
        public int ConstrainedByLevel;

        [SerializeField]
        public bool RemoveAfterStart = true;

        /// <summary>
        /// Comparison for List.Sort, ordering wizards by ascending Id.
        /// </summary>
        public static int SortMethod(Wizard w1, Wizard w2)
        {
            return w1.Id.CompareTo(w2.Id);
        }

        #region Dynamic properties

        public bool Running { get; private set; }
        public WizardStep CurrentActiveStep { get; private set; }

        public bool IsResumePoint
        {
            // Requires CurrentActiveStep to be set.
            get { return CurrentActiveStep.State.ResumePoint; }
        }

        #endregion

        #region Internal methods

        internal bool TryStart(WizardManager.Event wizardEvent, bool activate = false)
        {
            // A running wizard is never restarted, and the event must match StartCondition.
            if (Running || !wizardEvent.AppliesTo(StartCondition))
            {
                return false;
            }

            if (Steps == null || Steps.Count == 0)
            {
                return false;
            }

            // Without activate, Running is set but CurrentActiveStep stays unchanged until
            // Activate is called.
            if (activate)
            {
                Activate();
            }

            Running = true;
            return true;
        }

        internal void Activate()
        {
            // Always the first list entry, whatever its step Id.
            var firstStep = Steps[0];

            firstStep.Activate();

            CurrentActiveStep = firstStep;
        }

        internal void ForceStepSet(int stepId, bool convertToSimpleId)
        {
            if (convertToSimpleId)
            {
                // Turns a unique id back into a step Id (3007 in wizard 3 gives 7), then finds
                // that step's list position, as CheckSteps looks steps up by Id.
                var simpleId = stepId - UniqueIdShift * Id;
                stepId = Steps.FindIndex(ws => ws.Id == simpleId);
            }

            // Without conversion, stepId is used as a list index. The old step is deactivated
            // before the new one activates, so a step must already be active.
            CurrentActiveStep.Deactivate();
            var newStep = Steps[stepId];

            newStep.Activate();

            CurrentActiveStep = newStep;
        }

        internal void TryForceStart(WizardManager.Event wizardEvent, int stpeId, bool checkIfStartPossible)
        {
            // Unlike TryStart, this checks neither Running nor an empty Steps list, does not
            // deactivate a previous step, and skips StartCondition when checkIfStartPossible is
            // false. stpeId is a list index.
            if (checkIfStartPossible && !wizardEvent.AppliesTo(StartCondition))
            {
                return;
            }

            Running = true;

            var firstStep = Steps[stpeId];

            firstStep.Activate();

            CurrentActiveStep = firstStep;
        }

        internal void ForceStart(int stpeId)
        {
            // Same as TryForceStart with no condition check; any previous active step is left as
            // is.
            Running = true;

            var firstStep = Steps[stpeId];

            firstStep.Activate();

            CurrentActiveStep = firstStep;
        }

        internal bool IsFinishedByCondition(WizardManager.Event wizardEvent)
        {
            // Only tests FinishCondition; it does not stop the wizard.
            return wizardEvent.AppliesTo(FinishCondition);
        }

        internal int GetActiveStepUniqueId()
        {
            if (CurrentActiveStep == null)
            {
                return -1;
            }

            // Example: wizard 12 with active step 4 gives 12004. -1 means no step is active.
            return Id * UniqueIdShift + CurrentActiveStep.Id;
        }

        internal bool TryFinish(WizardManager.Event wizardEvent)
        {
            if (!Running)
            {
                return false;
            }

            // The active step decides finishing, not FinishCondition; on success the wizard stops.
            if (CurrentActiveStep == null || !CurrentActiveStep.TryFinish(wizardEvent))
            {
                return false;
            }

            Stop();
            return true;
        }

        internal bool TryCancel(WizardManager.Event wizardEvent)
        {
            if (!Running)
            {
                return false;
            }

            // With no active step the wizard's own CancelCondition decides; otherwise the active
            // step does.
            if (CurrentActiveStep == null)
            {
                if (!wizardEvent.AppliesTo(CancelCondition))
                {
                    return false;
                }
            }
            else if (!CurrentActiveStep.TryCancel(wizardEvent))
            {
                return false;
            }

            Stop();
            return true;
        }

        internal bool ForceCancel()
        {
            // Stops a running wizard with no condition; returns false if it was not running.
            if (!Running)
            {
                return false;
            }

            Stop();
            return true;
        }

        public void ResetWizardInternalStates()
        {
            // Resets every step's internal state without touching Running or the active step.
            for (int i = 0; i < Steps.Count; i++)
            {
                Steps[i].ResetInternalStates();
            }
        }

        internal bool CheckSteps(WizardManager.Event wizardEvent)
        {
            if (Steps == null || Steps.Count == 0 || CurrentActiveStep == null)
            {
                return false;
            }

            int nextStepId;

            // The active step decides whether to move on and which step Id comes next; it is not
            // deactivated here.
            if (!CurrentActiveStep.TryJumpToNextStep(wizardEvent, out nextStepId))
            {
                return false;
            }

            // Looks up by step Id, not list position. If no step matches, an error is logged,
            // CurrentActiveStep becomes null and Running stays true.
            CurrentActiveStep = Steps.Find(ws => ws.Id == nextStepId);

            if (CurrentActiveStep == null)
            {
                Debug.LogError(string.Format("Couldn't find step ID = {0} for Wizard = {1}", nextStepId, Id));
                return false;
            }

            CurrentActiveStep.Activate();

            return true;
        }

        #endregion

        #region Inner logic

        /// <summary>
        /// Shared by finish and cancel: deactivates the active step, clears it and marks the wizard
        /// as not running.
        /// </summary>
        private void Stop()
        {
            if (CurrentActiveStep != null)
            {
                CurrentActiveStep.Deactivate();
            }

            CurrentActiveStep = null;

            Running = false;
        }

        #endregion
    }
}
