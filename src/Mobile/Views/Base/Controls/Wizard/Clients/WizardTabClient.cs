/*
 * Ties a wizard step to a TabManager. When run as SwitchTab it selects TabToSwitch. While enabled
 * it listens for tab changes during the steps in RunOnSteps: it closes the wizard popup whenever
 * the selected tab differs from TargetTab, and for ShowOnlyForCurrentTab it reopens the popup on
 * TargetTab.
 */
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
	public class WizardTabClient : WizardStepClient
	{
		public enum ActionType
		{
			SwitchTab,
			HideWizard,
			ShowOnlyForCurrentTab
		}

		public TabManager TabManager;
		public ActionType Action;
		public int TargetTab;
		public int TabToSwitch;

		protected void Awake()
		{
			// Failing here lets OnEnabled and OnDisabled use TabManager without null checks.
			if (TabManager == null)
			{
				throw new System.InvalidOperationException("WizardTabClient.TabManager required!");
			}
		}

		protected override void OnDisabled()
		{
			TabManager.OnSelectedIndexChanged -= HandleTab;
		}

		protected override void OnEnabled()
		{
			TabManager.OnSelectedIndexChanged += HandleTab;
		}

		private void HandleTab()
		{
			if (!RunOnSteps.Contains(WizardManager.Instance.ActiveWizardStepId))
			{
				return;
			}
			switch (Action)
			{
				case ActionType.HideWizard:
					if (TabManager.SelectedIndex != TargetTab)
					{
						WizardManager.Instance.Popup.CloseSync();
					}
					break;
				case ActionType.ShowOnlyForCurrentTab:
					if (TabManager.SelectedIndex != TargetTab)
					{
						WizardManager.Instance.Popup.CloseSync();
					}
					else
					{
						WizardManager.Instance.ShowWizardPopup();
					}
					break;
			}
		}

		protected override void RunImplementation(System.Action callback)
		{
			// Only SwitchTab acts when the step runs; the other actions work through HandleTab.
			if (Action == ActionType.SwitchTab)
			{
				TabManager.SelectedIndex = TabToSwitch;
			}
		}
	}
}
