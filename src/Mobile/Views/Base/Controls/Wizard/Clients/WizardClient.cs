/*
 * Base class that connects a component to WizardManager events, whether or not the manager exists
 * yet. On enable it subscribes at once and calls WizardChanged if the manager instance exists.
 * Otherwise it waits for WizardManager.Created and subscribes then. On disable it removes both the
 * Created handler and the subclass subscription.
 */
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
    public abstract class WizardClient : MonoBehaviour
    {
        protected abstract void WizardChanged();
        protected abstract void Subscribe();
        protected abstract void Unsubscribe();

        protected void OnEnable()
        {
            if (!SubscribeImpl())
            {
                // The handler is only attached here, so a client enabled after the manager exists
                // never waits on Created.
                WizardManager.Created += DelayedSubscribe;
            }
            else
            {
                WizardChanged();
            }
            OnEnabled();
        }

        protected void OnDisable()
        {
            UnsubscribeImpl();
            OnDisabled();
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }

        private void DelayedSubscribe()
        {
            // Unsubscribing first removes the Created handler and any earlier subscription, so a
            // repeated Created event cannot subscribe twice.
            UnsubscribeImpl();
            SubscribeImpl();
        }

        private bool SubscribeImpl()
        {
            if (SingletonBehavior<WizardManager>.Instance == null)
            {
                return false;
            }

            Subscribe();
            return true;
        }

        private void UnsubscribeImpl()
        {
            WizardManager.Created -= DelayedSubscribe;
            // Unsubscribe is skipped when there is no manager, because subclasses unsubscribe
            // through the instance.
            if (SingletonBehavior<WizardManager>.Instance != null)
            {
                Unsubscribe();
            }
        }
    }
}
