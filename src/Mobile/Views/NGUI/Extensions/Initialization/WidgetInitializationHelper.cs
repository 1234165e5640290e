using Assets.Mobile.Views.NGUI.Extensions.Bindings.Collections;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Initialization
{
    /// <summary>
    /// A collection source that anchors each item through the item's UIRect, so subclasses can
    /// adjust the anchoring per rect.
    /// </summary>
    public class WidgetInitializationHelper : CollectionSourceBinding
    {
        protected override void SetChildAnchors(GameObject item)
        {
            var rect = item != null ? item.GetComponent<UIRect>() : null;
            if (rect != null)
            {
                SetChildAnchors(rect);
            }
        }

        protected virtual void SetChildAnchors(UIRect rect)
        {
            base.SetChildAnchors(rect.gameObject);
        }
    }
}
