/*
 * Plays random clips from Animations on this object's Animator in an endless loop, cross-fading
 * over 0.5 s and waiting out each clip plus a random pause.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class AnimationRandom : MonoBehaviour
    {
        public float MinRandomValue;
        public float MaxRandomValue;
        public List<AnimationClip> Animations;
        private Animator animator;
        private AnimationClip currentClip;

        private void OnEnable()
        {
            animator = GetComponent<Animator>();
            // With no Animator, or a disabled one, it logs a warning and the loop is never
            // started.
            if (animator == null || !animator.enabled)
            {
                Debug.LogWarning(name + " Missing animator.");
                return;
            }
            StartCoroutine(PlayAnimation());
        }

        private IEnumerator PlayAnimation()
        {
            // The count is checked again on every pass, so emptying the list ends the loop.
            while (Animations.Count > 0)
            {
                currentClip = Animations[Random.Range(0, Animations.Count)];
                animator.CrossFade (currentClip.name, 0.5f);
                // Example: a 2 s clip with a random range of 1 to 3 waits between 3 and 5 s before
                // the next pick.
                yield return new WaitForSeconds(currentClip.length + Random.Range(MinRandomValue, MaxRandomValue));
            }
            yield break;
        }
    }
}
