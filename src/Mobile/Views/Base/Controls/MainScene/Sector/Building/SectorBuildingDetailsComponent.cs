/*
 * Minimal ISectorBuildingDetailsComponent that only exposes its own GameObject; it reports no drag
 * handler and ignores offset, collider size and drag camera updates.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building
{
  public class SectorBuildingDetailsComponent : MonoBehaviour, ISectorBuildingDetailsComponent
  {
    public IDragHandler GetColliderClick()
    {
      return null;
    }

    public GameObject GetGameObject()
    {
      return this.gameObject;
    }

    public void UpdateOffset(Vector3 offset)
    {
    }

    public void SetColliderDimensions(Vector3 size)
    {
    }

    public void UpdateDragCamera(IDraggableCamera sectorCamera)
    {
    }
  }
}
