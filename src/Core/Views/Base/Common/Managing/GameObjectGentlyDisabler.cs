/*
 * Implements gentle disabling by activating or deactivating the whole GameObject, which also hides
 * its children.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class GameObjectGentlyDisabler : MonoBehaviour, IGentlyDisabler
    {
        public bool GentlyDisabled { get; private set; }

        public void EnableGently()
        {
            gameObject.SetActive(true);
            GentlyDisabled = false;
        }

        public void DisableGently()
        {
            gameObject.SetActive(false);
            GentlyDisabled = true;
        }
    }
}
