/*
 * Turns a boolean binding value into a press state, where true becomes Active and false becomes
 * Normal. The state goes to Target's StateController and, when Recursively is set, to every
 * StateController below this object.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    public class HsvBinding : BooleanBinding
    {
        public StateController Target;

        public bool Recursively;

        public void SetPressingState(ChangableState state)
        {
            if (Target)
            {
                Target.SetStateAndForceTweenState(state);
            }

            if (Recursively)
            {
                SetRecursively(transform, state);
            }
        }

        /// <summary>
        /// Walks children, grandchildren and so on, depth first; the transform passed in is not
        /// updated itself.
        /// </summary>
        protected void SetRecursively(Transform tr, ChangableState state)
        {
            foreach (Transform t in tr)
            {
                var sc = t.GetComponentCached<StateController>();
                if (sc)
                {
                    sc.SetStateAndForceTweenState(state);
                }

                SetRecursively(t, state);
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            // With no Target, nothing is applied, not even the recursive pass, and only a warning
            // is logged.
            if (Target != null)
            {
                SetPressingState(newValue ? ChangableState.Active : ChangableState.Normal);
            }
            else
            {
                Debug.LogWarning("ActivityTarget not found", gameObject);
            }
        }
    }
}
