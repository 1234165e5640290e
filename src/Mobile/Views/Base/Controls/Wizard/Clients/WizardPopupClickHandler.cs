/*
 * Maps a wizard popup button click to a WizardManager operation chosen by the integer Action.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public class WizardPopupClickHandler : MonoBehaviour
    {
        [EnumForInteger("WizardPopupActionTypes")]
        public int Action;

        protected void OnClick()
        {
            if (!enabled)
            {
                return;
            }

            if (WizardManager.Instance == null)
            {
                return;
            }

            switch (Action)
            {
                // Next stops the voice, closes the popup synchronously and advances the active
                // step. Skip only advances, leaving sound and popup alone.
                case (int) WizardPopupActionTypes.Next:
                    StopPlaySound();
                    WizardManager.Instance.Popup.CloseSync();
                    WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
                    break;
                case (int) WizardPopupActionTypes.Skip:
                    WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
                    break;
                // Skips the whole wizard rather than a single step.
                case (int) WizardPopupActionTypes.SkipImmediately:
                    StopPlaySound();
                    WizardManager.Instance.SkipWizard();
                    break;
                case (int) WizardPopupActionTypes.Close:
                    StopPlaySound();
                    // Closes the popup without advancing the step.
                    WizardManager.Instance.Popup.Close();
                    break;
                default:
                    break;
            }
        }

        private void StopPlaySound()
        {
            if (WizardSoundClient.Instance != null)
            {
                WizardSoundClient.Instance.Stop();
            }
        }

        
    }
}
