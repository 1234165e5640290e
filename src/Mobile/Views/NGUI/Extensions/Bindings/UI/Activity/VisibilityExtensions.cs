using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Activity
{
    public static class VisibilityExtensions
    {
        /// <summary>
        /// Shows or hides the widgets of an object and its children while the object itself stays
        /// active, so its bindings keep working.
        /// </summary>
        public static void SetVisible(this GameObject gameObject, bool visible)
        {
            foreach (var widget in gameObject.GetComponentsInChildren<UIWidget>(true))
            {
                widget.enabled = visible;
            }
        }
    }
}
