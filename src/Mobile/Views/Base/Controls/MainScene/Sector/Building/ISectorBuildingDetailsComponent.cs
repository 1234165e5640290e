/*
 * Building details component in a sector. It gives its collider drag handler and its GameObject,
 * and lets callers update its Vector3 offset, its collider dimensions and the draggable camera it
 * uses.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building
{
    public interface ISectorBuildingDetailsComponent
    {
        IDragHandler GetColliderClick();
        GameObject GetGameObject();
        void UpdateOffset(Vector3 offset);
        void SetColliderDimensions(Vector3 size);
        void UpdateDragCamera(IDraggableCamera sectorCamera);
    }
}
