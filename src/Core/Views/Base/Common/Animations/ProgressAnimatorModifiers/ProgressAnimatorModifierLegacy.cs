/*
 * Drives the end of a progress animation with a legacy Animation clip, so the clip finishes
 * exactly when the progress time runs out. If the remaining time is at least the clip length,
 * Modify returns a speed that brings the progress value to 1 by the moment the clip must start.
 * Otherwise it starts the clip partway through. OnFinish plays the clip on loop if Modify did not
 * already start it.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations.ProgressAnimatorModifiers
{
    public class ProgressAnimatorModifierLegacy : MonoBehaviour, IProgressAnimatorModifier
    {
        public Animation AnimatedObject;
        public string FinishAnimName;

        private bool _isFinished;
        private GameObject _animatedGameObject;

        /// <summary>
        /// If no target object was assigned, the Animation field's own GameObject is used. The
        /// setter then reads the Animation component back from it.
        /// </summary>
        private void Awake()
        {
            if (!AnimatedGameObject)
            {
                AnimatedGameObject = (AnimatedObject != null) ? AnimatedObject.gameObject : null;
            }
        }

        public GameObject AnimatedGameObject
        {
            get
            {
                return _animatedGameObject;
            }
            set
            {
                _animatedGameObject = value;
                if (value != null)
                {
                    // This replaces any Animation assigned in the inspector with the one on the
                    // new object, or null if that object has none.
                    AnimatedObject = AnimatedGameObject.GetComponent<Animation>();
                }
            }
        }

        public bool Modify(float leftTime, float currentValue, out float value, out float speed)
        {
            value = 0f;
            speed = 0f;

            // Returns false without touching the animation when there is no Animation, no clip
            // name, no such clip, or no time left.
            if (!AnimatedObject || string.IsNullOrEmpty(FinishAnimName) || !AnimatedObject.GetClip(FinishAnimName) || leftTime <= 0f)
            {
                return false;
            }

            var animFinishTime = AnimatedObject.GetClip(FinishAnimName).length;
            var animStartTime = leftTime - animFinishTime;
            // When the clip is longer than the time left, it plays from the offset. For example,
            // with a 2 s clip and 0.5 s left, playback starts at 1.5 s so it ends with the
            // progress.
            if (animStartTime <= 0f)
            {
                // play animation from (-animStartTime) pos_in_sec
                AnimatedObject.Play(FinishAnimName);
                AnimatedObject[FinishAnimName].time = Mathf.Abs(animStartTime); // set time == offsetFromAnimationStart

                value = 1f;
                _isFinished = true;
            }
            else
            {
                // With value 0.4, 5 s left and a 2 s clip, animStartTime is 3, so the speed is 0.2
                // per second and the value reaches 1 just as the clip must begin.
                var forwardToAnimationSpeed = (1f - currentValue) / animStartTime; // 1f is because we want interpolate [currentValue; 1]

                value = currentValue;
                speed = forwardToAnimationSpeed;
                _isFinished = false;
            }

            return true;
        }

        public void OnFinish(float leftTime)
        {
            if (!AnimatedObject || !AnimatedObject.GetClip(FinishAnimName) || _isFinished)
            {
                return;
            }

            // PlayNow starts the clip at once. Loop mode then repeats it until something else
            // plays.
            AnimatedObject.PlayQueued(FinishAnimName, QueueMode.PlayNow).wrapMode = WrapMode.Loop;
            _isFinished = true;
        }
    }
}
