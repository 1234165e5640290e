/*
 * Passes Unity's OnMouseEnter on as the MouseEntered event. Subscriptions change under a lock on
 * the component, and nothing is called when there are no subscribers.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.Mono
{
    public class MonoBehaviourEnterBinding : MonoBehaviour
    {
        public event Action MouseEntered
        {
            add { lock (this) { m_MouseEntered += value; } }
            remove { lock (this) { m_MouseEntered -= value; } }
        }
        
        public void OnMouseEnter()
        {
            if (m_MouseEntered != null)
                m_MouseEntered();
        }

        private Action m_MouseEntered;
    }
}
