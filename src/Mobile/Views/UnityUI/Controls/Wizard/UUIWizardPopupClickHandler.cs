/*
 * Registers the base OnClick for pointer clicks on this object's UUICustomEventTrigger, and logs a
 * warning with the object name when that trigger is missing.
 */
using Assets.Core.Views.UnityUI.Common;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard
{
	public class UUIWizardPopupClickHandler : WizardPopupClickHandler
	{
		protected void Awake()
		{
			var trigger = GetComponent<UUICustomEventTrigger>();
			if (trigger)
			{
				trigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, OnClick);	
			}
			else
			{
				Debug.LogWarning(string.Format("{0}. UUIOnClickBinding. UUICustomEventTrigger required.", name));
			}
		}
	}
}
