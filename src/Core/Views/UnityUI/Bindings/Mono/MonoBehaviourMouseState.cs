/*
 * Keeps IsMouseOver true while Unity reports the mouse over this object's collider and sets it
 * back to false when the mouse leaves.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.Mono
{
    public class MonoBehaviourMouseState : MonoBehaviour
    {
        public bool IsMouseOver;

        public void OnMouseOver()
        {
            IsMouseOver = true;
        }

        public void OnMouseExit()
        {
            IsMouseOver = false;
        }
    }
}
