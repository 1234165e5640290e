/*
 * Routes pointer clicks from a UUICustomEventTrigger on the same object to the tab click callback
 * held by the base behaviour.
 */
using UnityEngine.EventSystems;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.Base.Common.Buttons;

namespace Assets.Core.Views.UnityUI.Common.Buttons
{
    public class UUITabButtonBehavior : TabButtonBehaviour
    {
        protected void Awake()
        {
            var trigger = GetComponent<UUICustomEventTrigger>();
            if (!trigger)
            {
                return;
            }

            trigger.RegisterEventCallback(EventTriggerType.PointerClick, OnPointerClick);
        }

        public void OnPointerClick()
        {
            // _click is read at click time, so a callback set after Awake still fires.
            if (_click != null)
            {
                _click();
            }
        }
    }
}
