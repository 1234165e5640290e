/*
 * Hooks a custom event trigger's pointer clicks, when one is attached to the same GameObject, to
 * OnPointerClick during the base wizard helper's awake step.
 */
using Assets.Core.Views.UnityUI.Common;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Helpers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Assets.Mobile.Views.UnityUI.Controls.Bindings
{
    [RequireComponent(typeof(UUIWizardFormHelper))]
    public class UUIWizardFormHelper : WizardFormHelper
    {
        private UUICustomEventTrigger _eventTrigger;

        protected override void OnAwake()
        {
            base.OnAwake();

            _eventTrigger = GetComponent<UUICustomEventTrigger>();
            // The trigger is optional; without it no click callback is registered.
            if (_eventTrigger != null)
            {
                _eventTrigger.RegisterEventCallback(EventTriggerType.PointerClick, OnPointerClick);
            }
        }

        public void OnPointerClick()
        {
            // _key and _extraKey come from the base class.
            if (_key == null || _extraKey == null)
            {
                return;
            }
        }
    }
}
