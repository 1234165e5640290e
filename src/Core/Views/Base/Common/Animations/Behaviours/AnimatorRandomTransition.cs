/*
 * On each entry to the state, writes a random integer into an animator parameter, so transitions
 * conditioned on it take a random branch.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations.Behaviours
{
    /// <summary>
    /// Random transition for animation state
    /// </summary>
    public class AnimatorRandomTransition : StateMachineBehaviour
    {
        public string ParameterName;
        public int MinRandomValue;
        public int MaxRandomValue;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The upper bound is excluded: 0 and 3 give 0, 1 or 2.
            var intValue = Random.Range(MinRandomValue, MaxRandomValue);
            if(!string.IsNullOrEmpty(ParameterName))
                animator.SetInteger(ParameterName, intValue);
        }
    } 
}
