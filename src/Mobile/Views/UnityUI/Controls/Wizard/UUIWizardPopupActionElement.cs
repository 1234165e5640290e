/*
 * Routes pointer clicks on this object's UUICustomEventTrigger to the base OnClick; without that
 * component, no click is registered and nothing is logged.
 */
using Assets.Core.Views.UnityUI.Common;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard
{
	public class UUIWizardPopupActionElement : WizardPopupActionElement
	{
		protected void Awake()
		{
			var trigger = GetComponent<UUICustomEventTrigger>();
			if (trigger)
			{
				trigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, OnClick);	
			}
		}
	}
}
