/*
 * Runs the base double-click logic on clicks from the UUICustomEventTrigger on the same object.
 * Each PointerClick is passed to OnClick, which ignores clicks while the component is disabled.
 * Reset adds the trigger in the editor if it is missing.
 */
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.UnityUI.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIOnDoubleClickBinding : OnDoubleClickBinding
    {
        protected override void OnAwake()
        {
            base.OnAwake();
            var trigger = GetComponent<UUICustomEventTrigger>();
            if (trigger)
            {
                // Every single click is forwarded. Detecting a double click is left to the base
                // OnClick.
                trigger.RegisterEventCallback(EventTriggerType.PointerClick, OnClick);
            }
            else
            {
                Debug.LogWarning(string.Format("{0}. UUIOnClickBinding. UUICustomEventTrigger required.", name));
            }
        }

        public override void OnClick()
        {
            // The trigger delivers clicks regardless of enabled, so disabled components drop them
            // here.
            if (!enabled)  return;
            base.OnClick();
        }

        /// <summary>
        /// Called by Unity in the editor when the component is added or reset. Adding the trigger
        /// lets the OnAwake registration find it.
        /// </summary>
        protected void Reset()
        {
            var trigger = GetComponent<UUICustomEventTrigger>();
            if (!trigger)
            {
                this.gameObject.AddComponent<UUICustomEventTrigger>();
            }
        }
    }
}
