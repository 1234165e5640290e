/*
 * When its wizard step runs, sets the ScrollRect's vertical normalized position to
 * PercentOfScroll, where 0 is the bottom and 1 the top.
 */
using System;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard.Helpers
{
	public class UUIWizardScrollRectHelper : WizardStepClient {
		public ScrollRect ScrollRect;
		[Range(0f, 1f)]
		public float PercentOfScroll;

		protected override void RunImplementation(Action callback)
		{
			if(ScrollRect == null)
			{
				return;
			}

			ScrollRect.verticalNormalizedPosition = PercentOfScroll;
		}
	}
}
