/*
 * Shows and hides GameObjects while keeping any IGentlyDisabler on the same object in step.
 * Activation turns on both the object and its gentle state, deactivation turns both off, and an
 * optional callback runs afterwards. Null objects are ignored and their callbacks are not invoked.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class Activator : IActivator
    {
        public void Activate(GameObject @object, Action<GameObject> onActivated = null)
        {
            if (@object == null)
            {
                return;
            }

            ActivateImpl(@object);
            if (onActivated != null)
            {
                onActivated(@object);
            }
        }

        public void Deactivate(GameObject @object, Action<GameObject> onDectivated = null)
        {
            if (@object == null)
            {
                return;
            }

            DeactivateImpl(@object);
            if (onDectivated != null)
            {
                onDectivated(@object);
            }
        }

        /// <summary>
        /// Virtual so subclasses can change how an object is shown. SetActive is skipped when the
        /// object is already active, and the gentle enabler runs only if it reports itself
        /// disabled.
        /// </summary>
        protected virtual void ActivateImpl(GameObject @object)
        {
            if (!@object.activeSelf)
            {
                @object.SetActive(true);
            }

            var gentlyDisabler = @object.GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;
            if (gentlyDisabler != null && gentlyDisabler.GentlyDisabled)
            {
                gentlyDisabler.EnableGently();
            }
        }

        protected virtual void DeactivateImpl(GameObject @object)
        {
            if (@object.activeSelf)
            {
                @object.SetActive(false);
            }

            var gentlyDisabler = @object.GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;
            if (gentlyDisabler != null && !gentlyDisabler.GentlyDisabled)
            {
                gentlyDisabler.DisableGently();
            }
        }
    }
}
