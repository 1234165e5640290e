/*
 * Passes Unity's OnMouseExit on as the MouseExited event, with subscriptions changed under a lock
 * on the component and no call when there are no subscribers.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.Mono
{
    public class MonoBehaviourExitBinding : MonoBehaviour
    {
        public event Action MouseExited
        {
            add { lock (this) { m_MouseExited += value; } }
            remove { lock (this) { m_MouseExited -= value; } }
        }

        public void OnMouseExit()
        {
            if (m_MouseExited != null)
                m_MouseExited();
        }

        private Action m_MouseExited;
    }
}
