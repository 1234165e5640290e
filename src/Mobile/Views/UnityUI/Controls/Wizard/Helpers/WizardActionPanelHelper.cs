/*
 * Links a wizard step to the IActionPanel found on ActionPanel in Awake: running the step closes
 * the panel, and while enabled the helper listens for panel state changes. When the panel opens
 * during an active step, it waits two frames, then asks the WizardManager singleton for an
 * explicit call on its active step id.
 */
using System;
using System.Collections;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard.Helpers
{
	public class WizardActionPanelHelper: WizardStepClient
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
			if (_panel == null)
			{
				throw new NullReferenceException("ActionPanelWizardHelper. Required action panel missing.");
			}
			_panel.OnStateChanged += CheckWizard;
		}

		protected override void OnDisabled()
		{
			if (_panel == null)
			{
				return;
			}
			
			_panel.OnStateChanged -= CheckWizard;
		}

		protected override void RunImplementation(Action callback)
		{
			if (_panel == null)
			{
				return;
			}
			_panel.IsOpened = false;
		}

		private void CheckWizard(bool opened)
		{
			// Closing events, no active step, or a call already pending are ignored, so several
			// openings within the two frames schedule one call.
			if (!opened || ActiveStepIndex < 0 || _coroutine != null)
			{
				return;
			}

			_coroutine = StartCoroutine(CallWithDelay());
		}
		
		private IEnumerator CallWithDelay ()
		{
			for (int index = 0; index < 2; index++)
			{
				yield return null;
			}
			
			SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
			// Cleared after the call so that the next opening can schedule again.
			_coroutine = null;
		}
	}
}
