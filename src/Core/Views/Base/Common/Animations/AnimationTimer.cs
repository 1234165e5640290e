/*
 * Flips a bool and sets an int on the Animator of the same object after random delays. While the
 * component is enabled, a coroutine walks the controller's parameter list over and over. Each
 * Bool-type parameter triggers one step on the BoolName parameter, and each Int-type parameter
 * triggers a delayed write to IntPropertyName. Disabling stops the coroutine, and
 * EnabledAnimationControl toggles the component. PlayDefaultAnimation restarts the loop so that
 * its next int write uses DefaultIntValue.
 */
using System.Collections;
using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class AnimationTimer : MonoBehaviour, IAnimatorControl
    {
        private bool _setDefaultIntValue;
        private Animator _animator;

        public float WaitTime = 1f;
        public float MinRandomValue;
        public float MaxRandomValue;

        public string BoolName;
        public string IntPropertyName;
        public int MaxIntPropertyValue;
        public int DefaultIntValue;

        protected void OnEnable()
        {
            _animator = GetComponent<Animator>();
            
            // No timer runs without an enabled Animator on this object; enabling the component
            // again retries.
            if( _animator == null || ! _animator.enabled )
                Debug.LogWarning( name + " Missing animator.");
            else
                StartCoroutine(AnimTimer());
        }

        protected void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator AnimTimer()
        {
            if (_animator.parameterCount == 0)
                yield break;

            while (_animator != null)
            {
                for (var i = 0; i < _animator.parameterCount; i++)
                {
                    var parameter = _animator.parameters[i];
                    switch (parameter.type)
                    {
                        case AnimatorControllerParameterType.Bool:
                            // The wait comes before the write. A true bool is held for WaitTime
                            // seconds, a false one for a random span from MinRandomValue to
                            // MaxRandomValue.
                            if (_animator.GetBool(BoolName))
                            {
                                yield return new WaitForSeconds(WaitTime);
                                _animator.SetBool(BoolName, false);
                            }
                            else
                            {
                                yield return new WaitForSeconds(UnityEngine.Random.Range(MinRandomValue, MaxRandomValue));
                                _animator.SetBool(BoolName, true);
                            }
                            break;
                        case AnimatorControllerParameterType.Int:
                            // The value is fixed before the wait. The int overload excludes the
                            // top, so MaxIntPropertyValue 4 yields 1, 2 or 3.
                            var intValue = !_setDefaultIntValue ? UnityEngine.Random.Range(1, MaxIntPropertyValue) : DefaultIntValue;
                            _setDefaultIntValue = false;
                            yield return new WaitForSeconds(UnityEngine.Random.Range(MinRandomValue, MaxRandomValue));
                            _animator.SetInteger(IntPropertyName, intValue);
                            break;
                    }
                }
                // Yields one frame per pass, so a controller with no Bool or Int parameters does
                // not spin forever inside a single frame.
                yield return null;
            }
        }

        public void PlayDefaultAnimation()
        {
            if (_animator == null)
                return;

            // The restarted timer's next Int draw takes the default and clears the flag.
            _setDefaultIntValue = true;
            // Discards any pending wait so the loop starts over at once.
            StopAllCoroutines();
            StartCoroutine(AnimTimer());
        }

        public bool EnabledAnimationControl
        {
            get { return enabled; }
            set { enabled = value; }
        }
    }
}
