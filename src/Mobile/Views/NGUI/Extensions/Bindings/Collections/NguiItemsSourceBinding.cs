/*
 * Anchors each item made by the collection source to this object's UIWidget, or to this transform
 * when there is no widget. After the base anchoring, SetChildAnchors sets the item widget's anchor
 * update mode and may point its left and right anchors at that target. It then resets the anchors
 * so the new targets take effect. Subclasses can override the container, the update mode and
 * whether horizontal anchors apply.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Collections
{
    /// <summary>
    /// A collection source whose items are anchored to Container, with the anchor update mode of
    /// GetAnchorUpdateType and, when CanApplyHorizontalAnchors, stretched to its width.
    /// </summary>
    public class NguiItemsSourceBinding : CollectionSourceBinding
    {
        public bool HorizontalAnchors;

        protected virtual UIWidget Container
        {
            get { return GetComponent<UIWidget>(); }
        }

        protected override Transform AnchorTarget
        {
            get
            {
                var container = Container;
                return container != null ? container.transform : transform;
            }
        }

        protected virtual UIRect.AnchorUpdate GetAnchorUpdateType()
        {
            return AnchorUpdate;
        }

        protected virtual bool CanApplyHorizontalAnchors()
        {
            return HorizontalAnchors;
        }

        protected override void SetChildAnchors(GameObject item)
        {
            base.SetChildAnchors(item);

            var widget = item != null ? item.GetComponent<UIWidget>() : null;
            // Items without a UIWidget keep only the base anchoring.
            if (widget == null)
            {
                return;
            }

            widget.updateAnchors = GetAnchorUpdateType();
            if (CanApplyHorizontalAnchors())
            {
                widget.leftAnchor.target = AnchorTarget;
                widget.rightAnchor.target = AnchorTarget;
            }
            widget.ResetAnchors();
        }
    }
}
