/*
 * Drives the end of a progress animation with a Mecanim Animator, so its finish state completes
 * exactly when the progress time runs out. Modify either returns a speed that moves the value to 1
 * before the state should start, or jumps the state to the matching normalized time. OnFinish
 * plays it from the start when Modify has not. A coroutine can stop the Animator once the state
 * has run to its end.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations.ProgressAnimatorModifiers
{
    public class ProgressAnimatorModifierMecanim : MonoBehaviour, IProgressAnimatorModifier
    {
        /// <summary>
        /// When true, the Animator is stopped after the finish state has had time to play once.
        /// </summary>
        public bool StopAnimationAfterPlay = true;

        public string FinishAnimName;

        private Animator _animator;
        private bool _isFinished;
        private GameObject _animatedGameObject;

        /// <summary>
        /// Setting this looks for an Animator only on the object itself. Awake, when no Animator is
        /// set yet, searches children as well.
        /// </summary>
        public GameObject AnimatedGameObject
        {
            get
            {
                return _animatedGameObject;
            }
            set
            {
                _animatedGameObject = value;
                if (_animatedGameObject != null)
                {
                    _animator = _animatedGameObject.GetComponent<Animator>();
                }
            }
        }

        public bool Modify(float leftTime, float currentValue, out float value, out float speed)
        {
            value = 0f;
            speed = 0f;

            // Returns false with zero outputs when there is no Animator or it has no clip named
            // FinishAnimName.
            if (!IsAnimatorValid())
            {
                return false;
            }

            var animTime = AnimationHelper.GetAnimationCliplength(_animator, FinishAnimName);
            var animStartTime = leftTime - animTime;
            if (animStartTime <= 0)
            {
                animStartTime = Mathf.Abs(animStartTime);
                // With a 2 s clip and 0.5 s left, the offset is 1.5 s and the normalized time is
                // 0.75. The stop delay is 2 - 1.5 = 0.5 s, matching the time left.
                var normalizedTime = animStartTime / animTime;
                // Layer -1 plays the first state with this name found on any layer.
                _animator.Play(FinishAnimName, -1, normalizedTime);

                _isFinished = true;

                if (StopAnimationAfterPlay)
                {
                    StartCoroutine(StopAnimCourutine(animTime - animStartTime));
                }

                value = 1f;
            }
            else
            {
                // The speed covers the rest of the range [currentValue, 1] in the time before the
                // state must start. For example, 0.5 remaining over 4 s gives 0.125 per second.
                var forwardToAnimationSpeed = (1f - currentValue) / animStartTime; // 1f is because we want interpolate [currentValue; 1]

                value = currentValue;
                speed = forwardToAnimationSpeed;
                _isFinished = false;
            }

            return true;
        }

        public void OnFinish(float leftTime)
        {
            // Skipped when Modify already started the state, so the finish state is not restarted.
            if (!IsAnimatorValid() || _isFinished)
            {
                return;
            }

            var animTime = AnimationHelper.GetAnimationCliplength(_animator, FinishAnimName);
            _animator.Play(FinishAnimName);
            _isFinished = true;

            if (StopAnimationAfterPlay)
            {
                StartCoroutine(StopAnimCourutine(animTime));
            }
        }

        private IEnumerator StopAnimCourutine(float delay)
        {
            yield return new WaitForSeconds(delay);

            _animator.Stop();
        }

        private void Awake()
        {
            _animator = GetAnimator();
        }

        private bool IsAnimatorValid()
        {
            return _animator && AnimationHelper.HasClip(_animator, FinishAnimName);
        }

        private Animator GetAnimator()
        {
            if (_animator == null)
            {
                // The search includes inactive children, on AnimatedGameObject when it is set and
                // otherwise on this component's own object.
                _animator = !AnimatedGameObject ? GetComponentInChildren<Animator>(true) : AnimatedGameObject.GetComponentInChildren<Animator>(true);
            }

            return _animator;
        }
    }
}
