/*
 * At Awake, copies the inspector Size and Value onto the Scrollbar on this object, setting size
 * before value.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class ScrollBarExtension : MonoBehaviour
    {
        public float Value;

        public float Size;

        private void Awake()
        {
            transform.GetComponent<UnityEngine.UI.Scrollbar>().size = Size;
            transform.GetComponent<UnityEngine.UI.Scrollbar>().value = Value;
        }
    }
}
