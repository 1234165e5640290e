/*
 * Switches listed GameObjects and Behaviours on or off from an animation event. UnitEvent receives
 * the event's string and enables every item only when that string equals ActiveString.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    /// <summary>
    /// Show and hide game objects and components when reached key time in animation
    /// </summary>
    public class EnableByEvent : MonoBehaviour
    {
        [Header("Use animation event called UnitEvent")]
        public string ActiveString;

        public List<GameObject> ObjectsToHide;
        public List<Behaviour> ComponentsToHide;

        public void UnitEvent(string stateName)
        {
            if (ObjectsToHide != null)
                foreach (var item in ObjectsToHide)
                {
                    // Any other string hides the items, so one event key can both show and hide
                    // them.
                    item.SetActive(stateName == ActiveString);
                }

            if (ComponentsToHide != null)
                foreach (var item in ComponentsToHide)
                {
                    item.enabled = stateName == ActiveString;
                }
        }
    } 
}
