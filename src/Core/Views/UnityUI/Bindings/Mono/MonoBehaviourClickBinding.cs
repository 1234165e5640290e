/*
 * Raises MouseClicked when Unity sends OnMouseDown, which needs a collider on the object; handlers
 * are added and removed under a lock on the component.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.Mono
{
    public class MonoBehaviourClickBinding : MonoBehaviour
    {
        public event Action MouseClicked
        {
            add { lock (this) { m_MouseClicked += value; } }
            remove { lock (this) { m_MouseClicked -= value; } }
        }

        public void OnMouseDown()
        {
            if (m_MouseClicked != null)
                m_MouseClicked();
        }

        private Action m_MouseClicked;
    }
}
