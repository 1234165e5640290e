/*
 * When a wizard step runs, sets a ScrollRect's vertical scroll to a fixed fraction.
 */
using System;
using Assets.Core.Model;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using static Assets.Mobile.Views.Base.Controls.Wizard.WizardEnumsHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard.Helpers
{
	public class UUIWizardScrollRectSimpleHelper : WizardStepClient
	{
		public ScrollRect ScrollRect;

		[Range(0, 1)]
		public float PercentOfScroll;

		protected override void RunImplementation(Action callback)
		{
			if (ScrollRect == null)
				return;

			// Unity reads 0 as the bottom of the content and 1 as the top.
			ScrollRect.verticalNormalizedPosition = PercentOfScroll;
		}
	}
}
