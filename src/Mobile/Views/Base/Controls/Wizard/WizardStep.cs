/*
 * A serialized wizard step holding its UI state, cancel and finish conditions, and parallel lists
 * of transition conditions and target step ids. Events from WizardManager are tested against these
 * conditions. The first matching transition deactivates the step and yields the id at the same
 * index in NextSteps. Activate shows the state either in a WizardPopup2 opened through
 * AppViewModel.Popups, in alternative mode, or in the manager's own popup with localized text.
 * Deactivate closes both, and the Active flag makes repeated calls do nothing.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard
{
    [System.Serializable]
    public class WizardStep
    {
        #region Inspector Members

        public int Id;

        [SerializeField]
        public WizardStepUIState State;

        [SerializeField]
        protected WizardCondition.Root CancelCondition;

        [SerializeField]
        protected WizardCondition.Root FinishCondition;

        /// <summary>
        /// Conditions[i] leads to NextSteps[i], so NextSteps needs at least as many entries as
        /// Conditions.
        /// </summary>
        [SerializeField]
        protected List<WizardCondition.Root> Conditions;

        [SerializeField]
        protected List<int> NextSteps;

        #endregion

        #region Public Properties

        public bool Active { get; private set; }

        public int UniqueStepId { get; set; }

        #endregion

        #region Public Methods

        internal bool TryJumpToNextStep(WizardManager.Event wizardEvent, out int nextStepId)
        {
            // The first matching condition wins, even if later ones also apply; the step
            // deactivates before reporting the jump.
            for (var i = 0; i < Conditions.Count; i++)
            {
                var condition = Conditions[i];
                if (wizardEvent.AppliesTo(condition))
                {
                    Deactivate();
                    nextStepId = NextSteps[i];
                    return true;
                }
            }

            // -1 means no transition applied.
            nextStepId = -1;
            return false;
        }

        internal bool TryCancel(WizardManager.Event wizardEvent)
        {
            return wizardEvent.AppliesTo(CancelCondition);
        }

        internal bool TryFinish(WizardManager.Event wizardEvent)
        {
            return wizardEvent.AppliesTo(FinishCondition);
        }

        /// <summary>
        /// Returns empty unless the step is active and has a State.
        /// </summary>
        internal string GetSounTrackName()
        {
            if (State == null || !Active)
            {
                return string.Empty;
            }
            return State.SounTrack;
        }

        public void Activate()
        {
            if (Active)
            {
                return;
            }

            // Alternative mode first closes the manager's own popup, so only the WizardPopup2
            // shows this state.
            if (State.AlternativeMod)
            {
                WizardManager.Instance.Popup.CloseSync();
                AppViewModel.Popups.Open(PopupType.WizardPopup2, State);
            }
            else
            {
                OpenPopupIfNeed();
            }
            
            Active = true;
        }

        private void OpenPopupIfNeed()
        {
            // The popup opens only if there is text or at least one visual flag is set. Otherwise
            // nothing is shown, yet the step still becomes active.
            if (!string.IsNullOrEmpty(State.Text) ||
                    State.ShowFullShade ||
                    State.ShowLockedZone ||
                    State.LockUi ||
                    State.ShowGirl ||
                    State.ShowArrow ||
                    State.ShowPointer ||
                    State.ShowFullShade ||
                    State.LockUi ||
                    State.ShowBigAssistant ||
                    State.ShowSmallAssistant ||
                    State.ShowPointingShade ||
                    State.ShowGirl)
            {
                WizardManager.Instance.Popup.OpenSync(CopyState());
            }
        }

        private WizardStepUIState CopyState()
        {
            var stepUIState = State.MakeCopy();

            // Only the copy gets localized text; State.Text keeps its unlocalized value, so a
            // later activation localizes from it again.
            stepUIState.Text = !string.IsNullOrEmpty(State.Text) ? Localizer.Instance.Localize(State.Text) : string.Empty;

            return stepUIState;
        }

        public void Deactivate()
        {
            if (!Active)
            {
                return;
            }

            // Both popups are closed whichever mode opened the step.
            AppViewModel.Popups.CloseSync(PopupType.WizardPopup2);
            WizardManager.Instance.Popup.CloseSync();
            Active = false;
        }

        /// <summary>
        /// Resets the cancel condition and each transition condition, starting from each one's own
        /// root condition.
        /// </summary>
        public void ResetInternalStates()
        {
            CancelCondition.ResetConditionStates(CancelCondition.RootCondition);

            foreach (var conditions in Conditions)
            {
                conditions.ResetConditionStates(conditions.RootCondition);
            }
        }
        #endregion
    }
}
