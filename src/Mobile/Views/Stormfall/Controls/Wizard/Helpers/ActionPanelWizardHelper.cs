using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using Assets.Mobile.Views.NGUI.Controls;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.Controls.Wizard.Helpers
{
    /// <summary>
    /// When the action panel opens during the step TargetStep, this makes an explicit wizard call
    /// for that step a couple of frames later.
    /// </summary>
    public class ActionPanelWizardHelper : WizardStepClient
    {
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int TargetStep;
        public StormfallActionPanel Panel;
        private Coroutine _coroutine;

        protected override void OnEnabled()
        {
            if (Panel == null)
            {
                throw new NullReferenceException("ActionPanelWizardHelper. Required StormfallActionPanel missing");
            }

            Panel.OnStateChanged += CheckWizard;
        }

        protected override void OnDisabled()
        {
            if (Panel == null)
            {
                return;
            }

            Panel.OnStateChanged -= CheckWizard;
        }

        protected override void RunImplementation(Action callback)
        {
            if (Panel == null)
            {
                return;
            }

            // Running this step closes the panel. The callback is not invoked here.
            Panel.IsOpened = false;
        }

        private void CheckWizard(bool opened)
        {
            // Acts only when the panel opens during the target step, and only when no delayed call
            // is pending, so repeated state changes cannot queue duplicate calls.
            if (!(opened && WizardManager.Instance.ActiveWizardStepId == TargetStep && _coroutine == null))
            {
                return;
            }

            _coroutine = StartCoroutine(CallWithDelay());
        }

        private IEnumerator CallWithDelay()
        {
            // Waits two frames so the opened panel has laid out before the wizard continues.
            for (int i = 0; i < 2; i++)
            {
                yield return null;
            }

            // Uses the step that is active when the delay ends, which may differ from TargetStep
            // if the step changed meanwhile.
            WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
            _coroutine = null;
        }
    }
}
