/*
 * Plays an Animator state when the object is clicked and can report when that animation ends.
 * Awake registers OnClick with UUICustomEventTrigger and defaults TargetAnimator to one on this
 * object. OnEnable and OnDisable add and remove a listener on the animator's
 * AnimationStatesCallback, so its Exit event invokes OnFinishedCallback.
 */
using Assets.Core.Views.Base.Common.Animations.Behaviours;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Assets.Core.Views.Base.Common;


namespace Assets.Core.Views.UnityUI.Common
{
    public class UUIPlayAnimationOnClick : MonoBehaviour
    {
        public Animator TargetAnimator;
        public string StateName;
        public UnityEvent OnFinishedCallback;

        private AnimationStatesCallback _exitHandlerComponent;
        private UnityAction<AnimatorStateInfo> _exitListener;

        protected void Awake()
        {
            var trigger = GetComponent<UUICustomEventTrigger>();
            if (trigger)
            {
                trigger.RegisterEventCallback(EventTriggerType.PointerClick, OnClick);
            }
            else
            {
                // Without the trigger component, clicks never reach OnClick, though the finish
                // callback can still work.
                Debug.LogWarning(string.Format("{0}. UUIOnClickBinding. UUICustomEventTrigger required.", name));
            }

            if (TargetAnimator == null)
            {
                TargetAnimator = GetComponent<Animator>();
            }
        }

        public void OnClick()
        {
            if (TargetAnimator != null)
            {
                TargetAnimator.Play(StateName);
            }
        }

        protected void OnEnable()
        {
            if (OnFinishedCallback == null || TargetAnimator == null)
            {
                return;
            }

            // Awake runs before OnEnable, so the fallback Animator from Awake is already in place
            // here.
            _exitHandlerComponent = TargetAnimator.GetBehaviour<AnimationStatesCallback>();
            if (_exitHandlerComponent != null)
            {
                // The lambda is kept in a field because RemoveListener needs the same delegate
                // instance that was added.
                _exitListener = (info) => OnFinishedCallback.Invoke();
                _exitHandlerComponent.Exit.AddListener(_exitListener);
            }
        }

        protected void OnDisable()
        {
            if (OnFinishedCallback == null || TargetAnimator == null)
            {
                return;
            }

            if (_exitHandlerComponent != null && _exitListener != null)
            {
                _exitHandlerComponent.Exit.RemoveListener(_exitListener);
            }
        }
    }
}
