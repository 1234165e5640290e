/*
 * Exposes an animator state's enter, per-frame update and exit callbacks as UnityEvents that other
 * code can subscribe to. Exit listeners also receive the state's AnimatorStateInfo.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Core.Views.Base.Common.Animations.Behaviours
{
    public class AnimationStatesCallback : StateMachineBehaviour
    {
        /// <summary>
        /// A concrete subclass, so an event carrying AnimatorStateInfo can be created with new.
        /// </summary>
        class AnimatorStateInfoEvent : UnityEvent<AnimatorStateInfo> { }

        /// <summary>
        /// Each behaviour instance owns its own events, and this class never removes listeners.
        /// </summary>
        private readonly UnityEvent _enterCallback = new UnityEvent();
        private readonly UnityEvent _updateCallback = new UnityEvent();
        private readonly AnimatorStateInfoEvent _exitCallback = new AnimatorStateInfoEvent();

        public UnityEvent Enter
        {
            get { return _enterCallback; }
        }

        public UnityEvent Update
        {
            get { return _updateCallback;}
        }

        public UnityEvent<AnimatorStateInfo> Exit
        {
            get { return _exitCallback;}
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_enterCallback != null)
                _enterCallback.Invoke();
        }

        /// <summary>
        /// Fires on every frame the animator evaluates this state, so listeners run per frame.
        /// </summary>
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_updateCallback != null)
                _updateCallback.Invoke();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (_exitCallback != null)
                _exitCallback.Invoke(stateInfo);
        }
    }
}
