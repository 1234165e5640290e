/*
 * Drives StateController visuals from pointer presses. At Start it registers with the required
 * UUICustomEventTrigger, and pointer down and up switch Target to the Active and Normal states.
 * With Recursively set, every StateController found below this object gets the same state as well.
 */
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Managing;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common
{
    [RequireComponent(typeof(UUICustomEventTrigger))]
    public class UUIButtonPressHsv : MonoBehaviour
    {
        public StateController Target;
        public bool Recursively;

        protected void Start()
        {
            if (Target == null)
            {
                // Falls back to a controller on this object when none was assigned.
                Target = GetComponent<StateController>();
            }

            var trigger = GetComponent<UUICustomEventTrigger>();
            
            trigger.RegisterEventCallback(EventTriggerType.PointerDown, OnPointerDown);
            trigger.RegisterEventCallback(EventTriggerType.PointerUp, OnPointerUp);
        }

        public virtual void OnPointerDown()
        {
            SetPressingState(ChangableState.Active);
        }

        public virtual void OnPointerUp()
        {
            SetPressingState(ChangableState.Normal);
        }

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
        /// Walks all descendants depth-first, starting at the children, so a controller on this
        /// object itself is set only through Target.
        /// </summary>
        protected void SetRecursively(Transform tr, ChangableState state)
        {
            foreach (Transform child in tr)
            {
                var stateController = child.GetComponentCached<StateController>();
                if (stateController != null)
                {
                    stateController.SetStateAndForceTweenState(state);
                }

                SetRecursively(child, state);
            }
        }
    }
}
