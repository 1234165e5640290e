/*
 * Cancels the wizard, or makes an explicit call for the active step, when the wizard enters one of
 * RunOnSteps while the bound value is false. Step changes arrive through WizardManager's event;
 * with HandlePropertyChanges set, a value change re-runs the same check.
 */
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Helpers
{
	public class WizardBooleanHelper : BooleanBinding
	{
		public enum Actions
		{
			Cancel,
			ExplicitCall
		}

		public Actions Action;

		[WizardEnumsHelpers.WizardStepIdAsInt]
		public List<int> RunOnSteps;

		public bool HandlePropertyChanges;

		private bool _value;

		protected override void Bind()
		{
			base.Bind();
			WizardManager.Instance.ActiveWizardStepsChanged += HandleWizardStep;
		}

		protected override void Unbind()
		{
			base.Unbind();
			if (WizardManager.Instance != null)
			{
				WizardManager.Instance.ActiveWizardStepsChanged -= HandleWizardStep;
			}
		}

		private void HandleWizardStep()
		{
			// A true bound value blocks both actions, and so does a step that is not listed.
			if (!RunOnSteps.Contains(WizardManager.Instance.ActiveWizardStepId) || _value)
			{
				return;
			}
			switch (Action)
			{
				case Actions.Cancel:
					WizardManager.Instance.CancelWizard();
					break;
				case Actions.ExplicitCall:
					WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
					break;
			}
		}

		protected override void ApplyNewValue(bool newValue)
		{
			_value = newValue;
			if (HandlePropertyChanges)
			{
				HandleWizardStep();
			}
		}
	}
}
