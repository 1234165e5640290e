/*
 * Writes random integers into Animator parameters and passes state starts on to other animators.
 * On enable, ApplyRandom gives each RandomValue a value, stores it in CurrentValue and sets the
 * integer parameter named Name. The value is either a uniform draw between MinValue and MaxValue
 * or a weighted pick from RandomFactors. AnimationStateStarted finds the PlayAnother entries whose
 * PlayAfter matches the started state and plays or cross-fades their target states.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class AnimationRandomController : MonoBehaviour
    {
        [Serializable]
        public class RandomValue
        {
            public string Name;
            public int MinValue;
            public int MaxValue;
            public int CurrentValue;
            /// <summary>
            /// Weights by index. When the array is non-empty it replaces the uniform draw, the
            /// result is the chosen index, and MinValue is ignored.
            /// </summary>
            public int[] RandomFactors;
        }

        [Serializable]
        public class PlayAnotherState
        {
            public string PlayAfter;
            public Animator Target;
            public string TargetState;
        }

        public Animator Animator;
        public List<RandomValue> RandomValues;
        public bool Crossfade;
        public List<PlayAnotherState> PlayAnother;

        /// <summary>
        /// The attribute also lists OnEnable as an inspector menu item, so the draw can be rerun in
        /// place.
        /// </summary>
        [ContextMenu("Apply Random Values")]
        void OnEnable()
        {
            ApplyRandom();
        }

        public void ApplyRandom()
        {
            if (Animator == null || RandomValues == null || RandomValues.Count == 0)
                return;

            foreach (RandomValue randomValue in RandomValues)
            {
                if (randomValue.RandomFactors != null && randomValue.RandomFactors.Length > 0)
                {
                    ApplyRandomFactor(randomValue);
                    continue;
                }

                // The integer overload excludes the upper bound: MinValue 0 and MaxValue 3 give 0,
                // 1 or 2.
                randomValue.CurrentValue = UnityEngine.Random.Range(randomValue.MinValue, randomValue.MaxValue);
                Animator.SetInteger(randomValue.Name, randomValue.CurrentValue);
            }
        }

        protected void ApplyRandomFactor(RandomValue randomValue)
        {
            var totalChance = 0;
            var i = 0;
            // Only the first MaxValue weights count. With weights {1, 3, 5} and MaxValue 2, the
            // total is 4.
            for (; i < randomValue.RandomFactors.Length && i < randomValue.MaxValue; i++)
            {
                totalChance += randomValue.RandomFactors[i];
            }

            var randNum = UnityEngine.Random.Range(0, totalChance);
            var sum = 0;
            for (var j = 0; j < randomValue.RandomFactors.Length && j < randomValue.MaxValue; j++)
            {
                sum += randomValue.RandomFactors[j];
                // Continuing the example, a draw of 0 picks index 0 and draws 1 to 3 pick index 1,
                // a 3-in-4 chance. If the total is 0, the draw is 0, no sum exceeds it, and the
                // parameter is left unchanged.
                if (sum > randNum)
                {
                    randomValue.CurrentValue = j;
                    Animator.SetInteger(randomValue.Name, randomValue.CurrentValue);
                    break;
                }
            }
        }

        protected void AnimationStateStarted(string stateName)
        {
            if (Animator == null || PlayAnother == null || PlayAnother.Count == 0)
                return;

            var states = PlayAnother.FindAll(pa => pa.PlayAfter == stateName);
            if (states.Count == 0)
            {
                Debug.LogError("Cannot find 'PlayAnother' transition for state " + stateName, gameObject);
                return;
            }
            foreach (var state in states)
            {
                if (state.Target == null || string.IsNullOrEmpty(state.TargetState))
                {
                    Debug.LogError("'PlayAnother' item set incorrect, name = " + state.PlayAfter, gameObject);
                    // The return ends the whole loop, so entries after a misconfigured one are not
                    // played either.
                    return;
                }

                // CrossFade reads 0.5 as a fraction of the target state's length, not as seconds.
                if(Crossfade)
                    state.Target.CrossFade(state.TargetState, 0.5f);
                else
                    state.Target.Play(state.TargetState);
            }
        }
    }
}
