/*
 * Turns a bound boolean into the enabled or disabled look of UI elements. True selects the Normal
 * state, and false selects the Disabled state, on each StateController found. The same value also
 * goes to TargetForDisable.enabled. With Recursively set, the walk visits every descendant
 * depth-first.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIDisableHsvBinding : BooleanBinding
    {
        public Behaviour TargetForDisable;
        public bool Recursively;

        protected override void ApplyNewValue(bool newValue)
        {
            SetStateRecursively(transform, newValue, Recursively);
        }

        private void SetStateRecursively(Transform target, bool newValue, bool recursively)
        {
            StateController stateController = target.GetComponent<StateController>();
            if (stateController)
            {
                stateController.SetState(newValue ? ChangableState.Normal : ChangableState.Disabled);
            }
            if (TargetForDisable)
            {
                // This runs once for each visited transform, but always sets the same value.
                TargetForDisable.enabled = newValue;
            }
            if (recursively)
            {
                foreach (Transform child in target)
                {
                    SetStateRecursively(child, newValue, true);
                }
            }
        }
    }
}
