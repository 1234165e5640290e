using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector.Building
{
    /// <summary>
    /// Depth ordering for sector buildings. A slot with a lower Y gets a higher depth and draws
    /// above.
    /// </summary>
    public static class SectorBuildingDepthManager
    {
        public static int GetDepth(SectorSlotPos pos, Vector2 sectorSize)
        {
            // Example: sector height 1000 and slot Y 300 give depth 700. Fractions are truncated
            // toward zero.
            return (int)(sectorSize.y - pos.Y);
        }

        public static void SetChildrenDepth(Transform target, int depth, int delta)
        {
            if (target.childCount <= 0)
            {
                return;
            }

            var widgets = target.GetComponentsInChildren<UIWidget>(true);
            int index = 0;
            foreach (var widget in widgets)
            {
                // Children get consecutive depths from depth + delta upward, in hierarchy order.
                // Inactive children are included.
                widget.depth = depth + delta + index;
                index++;
            }
        }

        public static void SetDepthToWidget(UIWidget w, int value)
        {
            if (w != null)
            {
                w.depth = value;
            }
        }
    }
}
