/*
 * An invisible Graphic that builds no geometry but accepts raycasts anywhere in its rect, so it
 * can receive pointer events.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class InteractableWidget : Graphic, ICanvasRaycastFilter
    {
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return true;
        }

        protected override void UpdateGeometry()
        {
        }

        protected override void OnRectTransformDimensionsChange()
        {
            // Not requested during a layout rebuild.
            if (!CanvasUpdateRegistry.IsRebuildingLayout())
                SetLayoutDirty();
        }
    }
}
