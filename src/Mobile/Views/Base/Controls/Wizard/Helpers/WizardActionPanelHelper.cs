using System;
using System.Collections;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Helpers
{
    /// <summary>
    /// Wizard step client that forces the action panel closed on run and continues the wizard once
    /// the player opens it.
    /// </summary>
    public class WizardActionPanelHelper : WizardStepClient
    {
        public GameObject ActionPanel;

        private IActionPanel _panel;
        private Coroutine _coroutine;

        protected virtual void Awake()
        {
            _panel = ActionPanel.GetComponent<IActionPanel>();
        }

        protected override void OnEnabled()
        {
            // Throws on enable when the panel object has no IActionPanel, so a misconfigured step
            // fails early instead of never advancing.
            if (_panel == null)
                throw new NullReferenceException("ActionPanelWizardHelper. Required action panel missing.");
            _panel.OnStateChanged += CheckWizard;
            if (_coroutine != null)
                _coroutine = StartCoroutine(CallWithDelay());
        }

        protected override void OnDisabled()
        {
            if (_panel == null)
                return;
            _panel.OnStateChanged -= CheckWizard;
            if (_coroutine != null)
                StopCoroutine(_coroutine);
        }

        /// <summary>
        /// The callback is not invoked here; the step advances only through the explicit call made
        /// after the panel opens.
        /// </summary>
        protected override void RunImplementation(Action callback)
        {
            if (_panel == null)
                return;
            _panel.IsOpened = false;
        }

        private void CheckWizard(bool opened)
        {
            // Ignores closing, no active step and a pending delayed call, so repeated open events
            // trigger only one explicit call.
            if (!opened || ActiveStepIndex < 0 || _coroutine != null)
                return;
            _coroutine = StartCoroutine(CallWithDelay());
        }

        private IEnumerator CallWithDelay()
        {
            // Waits two frames before continuing the wizard, giving the opened panel time to
            // finish its state change.
            for (var index = 0; index < 2; ++index)
                yield return null;
            WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
            // Cleared only after the call, so opens during the delay are ignored.
            _coroutine = null;
        }
    }
}
