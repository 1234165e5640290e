/*
 * Gives pointer feedback by switching StateController components: pointer down sets them to Active
 * and pointer up sets them back to Normal. The assigned Target is updated first, and when
 * Recursively is set, every StateController below this transform is updated as well. Click only
 * raises the Clicked event for its listeners.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Managing;

namespace Assets.Core.Views.UnityUI.Common.Buttons
{
    public class ButtonPressHsv : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IClick, IClickHandler
    {
        public StateController Target;
        public bool Recursively;


        public event Action Clicked;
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
        /// Walks all descendants of tr depth-first, but not tr itself. A child with no
        /// StateController is still searched for deeper ones.
        /// </summary>
        protected void SetRecursively(Transform tr, ChangableState state)
        {
            foreach (Transform child in tr)
            {
                var stateController = child.GetComponentCached<StateController>();
                if (stateController) stateController.SetStateAndForceTweenState(state);
                SetRecursively(child, state);
            }
        }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            SetPressingState(ChangableState.Active);
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            SetPressingState(ChangableState.Normal);
        }
        public bool ClickEnabled { get; set; }

        public void Click()
        {
            // With no subscriber, a click does nothing.
            if (Clicked != null) Clicked();
        }
    }
}
