/*
 * Turns off the Target object when the mouse leaves this object's collider; does nothing while
 * Target is unset.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.Mono
{
    public class MonoBehaviourExitActivityBinding : MonoBehaviour
    {
        public GameObject Target;

        public void OnMouseExit()
        {
            if (Target == null)
                return;
            Target.SetActive(false);
        }
    }
}
