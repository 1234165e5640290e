using System;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard.Clients
{
	public class WizardComponentActivityClient : WizardStepClient
	{
		public Component Target;
		private Behaviour _behaviour;

		protected void Awake()
		{
			if(Target != null)
			{
				// Only a Behaviour has an enabled flag. For any other component _behaviour stays null,
				// and every state change is a no-op. Target is read only here.
				_behaviour = Target as Behaviour;
			}
		}

		protected override void OnDisabled()
		{
			SetComponentsState(true);
		}

		/// <summary>
		/// Running the step switches the component off. Disabling this client, having no wizards,
		/// or a wrong step switches it back on.
		/// </summary>
		protected override void RunImplementation(Action callback)
		{
			SetComponentsState(false);
		}

		protected override void ProcessIfNoWizards()
		{
			SetComponentsState(true);
		}

		protected override void HandleWrongStep()
		{
			SetComponentsState(true);
		}

		private void SetComponentsState(bool isEnabled)
		{
			if(_behaviour != null && _behaviour.enabled != isEnabled)
			{
				_behaviour.enabled = isEnabled;
			}
		}
	}
}
