/*
 * Links click commands to pointer clicks from the UUICustomEventTrigger on the same object. The
 * callback is registered at awake, and a click is ignored while this component is disabled. When
 * the component is added or reset in the editor, a trigger is added if one is missing, so the
 * awake registration can find it.
 */
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.UnityUI.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIOnClickBinding : OnClickBinding
    {
        protected override void OnAwake()
        {
            base.OnAwake();
            var trigger = GetComponent<UUICustomEventTrigger>();
            // Without a trigger only a warning is logged, and the binding never receives clicks.
            if (trigger)
            {
                trigger.RegisterEventCallback(EventTriggerType.PointerClick, OnClick);
            }
            else
            {
                Debug.LogWarning(string.Format("{0}. UUIOnClickBinding. UUICustomEventTrigger required.", name));
            }
        }

        protected override void OnClick()
        {
            // The trigger calls back even while this component is disabled, so the check sits
            // here.
            if (!enabled)  return;
            base.OnClick();
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset. Adding the trigger
        /// then makes the lookup in OnAwake succeed.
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
