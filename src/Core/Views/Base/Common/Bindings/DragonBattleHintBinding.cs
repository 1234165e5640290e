/*
 * Hides the target, defaulting to this GameObject, and shows it again FirstRunDelay seconds after
 * the binding is enabled or triggered.
 */
using System.Collections;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings
{
    public class DragonBattleHintBinding : TriggerBinding
    {
        public GameObject Target;
        public int FirstRunDelay = 5;

        protected GameObject ActivityTarget { get { return Target != null ? Target : gameObject; } }

        protected override void OnEnabled()
        {
            DoAction();
        }

        protected override void DoAction()
        {
            // Stopping the pending run restarts the delay, so triggers at 0 and 3 seconds with a
            // delay of 5 show the target at 8.
            StopAllCoroutines();
            ActivityTarget.SetActive(false);
            StartCoroutine(DelayedRun());
        }

        private IEnumerator DelayedRun()
        {
            yield return new WaitForSeconds(FirstRunDelay);
            ActivityTarget.SetActive(true);
        }
    }
}
