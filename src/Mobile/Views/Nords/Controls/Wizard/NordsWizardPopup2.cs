/*
 * Second wizard popup that, one frame after being enabled, sets its context's Intro flag when the
 * wizard's active step id is in IntroSteps and then asks the context to set its text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Nords.Popups;
using Assets.Mobile.Views.Base.Controls.Wizard;
using UnityEngine;
using JetBrains.Annotations;

// ReSharper disable CheckNamespace
namespace Assets.Mobile.Views.Nords.Controls.Wizard
{
	public class NordsWizardPopup2 : Popup<NordsWizardPopupContext2>
	{

		public override PopupType Type
		{
			get{return PopupType.WizardPopup2;}
		}

		[WizardEnumsHelpers.WizardStepIdAsInt]
		public List<int> IntroSteps;

		protected override void OnEnabled()
		{
			base.OnEnabled();

			StartCoroutine(CheckStep());
		}

		private IEnumerator CheckStep()
		{
			// Yields one frame, so the step id is read on the next frame rather than during
			// enabling.
			yield return null;

			Context.Intro.Set(IntroSteps.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId));

			Context.SetText();
		}
	}
}
