/*
 * Adds a UnityEvent to the inherited click binding, with control over order and timing.
 * BindingFirst runs the bound command before the UnityEvent; otherwise the event runs first.
 * WaitEndOfFrame defers both to the end of the current frame through a coroutine.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIOnClickEventBinding : UUIOnClickBinding
    {
        public bool BindingFirst;
        public bool WaitEndOfFrame;

        public UnityEvent Callback;

        protected override void OnClick()
        {
            // The enabled check happens at click time only. A deferred call still runs after the
            // wait even if the component is disabled in the meantime.
            if (!enabled)  return;

            if(WaitEndOfFrame)
            {
                StartCoroutine(DelayInvoke());
            }
            else
            {
                Invoke();
            }
        }

        /// <summary>
        /// Waits until the end of the frame, after rendering, and then runs the same Invoke as the
        /// direct path.
        /// </summary>
        private IEnumerator DelayInvoke()
        {
            yield return new WaitForEndOfFrame();
            Invoke();
        }

        private void Invoke()
        {
            if(BindingFirst)
            {
                // base.OnClick is the inherited handler, which does its own enabled check before
                // running the bound command.
                base.OnClick();
                if (Callback != null)
                {
                    Callback.Invoke();
                }
            }
            else
            {
                if (Callback != null)
                {
                    Callback.Invoke();
                }
                base.OnClick();
            }
        }
    }
}
