/*
 * While enabled, waits two seconds after the battle controller reports a finished battle, then
 * makes an explicit wizard call for the step active at that moment.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Nords.Controls.Battleground;
using UnityEngine;
using JetBrains.Annotations;

// ReSharper disable CheckNamespace
namespace Assets.Mobile.Views.Nords.Controls.Wizard
{
	public class WizardBattleHelper : MonoBehaviour
	{
		public BattleController Controller;

		protected void OnEnable()
		{
			Controller.OnBattleFinished += HandleBattleFinish;
		}

		protected void OnDisable()
		{
			Controller.OnBattleFinished -= HandleBattleFinish;
		}

		private void HandleBattleFinish()
		{
			StartCoroutine(HandleWithDelay());
		}

		private IEnumerator HandleWithDelay()
		{
			// The step id is read after the delay, so a step changed during those two seconds is
			// the one called.
			yield return new WaitForSeconds(2);
			SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
		}
	}
}
