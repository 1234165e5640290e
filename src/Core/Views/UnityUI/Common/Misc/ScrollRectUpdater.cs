/*
 * Scrolls a ScrollRect's content back to its origin whenever this component is enabled, by zeroing
 * the content's anchoredPosition.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    public class ScrollRectUpdater : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect _target;

        private void OnEnable()
        {
            _target.content.anchoredPosition = Vector2.zero;
        }
    }
}
