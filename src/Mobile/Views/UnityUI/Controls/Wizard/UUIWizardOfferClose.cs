/*
 * When the object wakes, closes the offer popup if the active wizard id is in RunOnSteps.
 */
using System.Collections.Generic;
using Assets.Core.ViewModel;
using Assets.Mobile.Views.Base.Controls.Wizard;
using static Assets.Mobile.Views.Base.Controls.Wizard.WizardEnumsHelpers;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard
{
	public class UUIWizardOfferClose : MonoBehaviour
	{
		[WizardIdAsInt]
		public List<int> RunOnSteps;

		protected void Awake()
		{
			// With no wizard manager present, the popup is left open.
			var wizard = WizardManager.Instance;

			if (wizard == null)
				return;

			if (RunOnSteps.Contains(wizard.ActiveWizardId))
				AppViewModel.Popups.Close(PopupType.OfferPopup);
		}
	}
}
