/*
 * Turns on the Target object when the mouse enters this object's collider; does nothing while
 * Target is unset.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.Mono
{
    public class MonoBehaviourEnterActivityBinding : MonoBehaviour
    {
        public GameObject Target;

        public void OnMouseEnter()
        {
            if (Target == null)
                return;
            Target.SetActive(true);
        }
    }
}
