/*
 * Sets an integer Animator parameter for the active wizard step, taking the parameter name and
 * value from the States entry at ActiveStepIndex.
 */
using System;
using System.Collections.Generic;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard.Clients
{
	public class WizardAnimationClient : WizardStepClient
	{
		[Serializable]
		public class State
		{
			public string Name;
			public int Value;
		}

		public Animator Animator;
		public List<State> States;

		protected override void RunImplementation(Action callback)
		{
			// A missing or disabled animator, or a step index past the end of States, leaves the
			// Animator unchanged.
			if(Animator == null || Animator.gameObject == null || !Animator.enabled || ActiveStepIndex >= States.Count)
			{
				return;
			}

			State state = States[ActiveStepIndex];
			Animator.SetInteger(state.Name, state.Value);
		}
	}
}
