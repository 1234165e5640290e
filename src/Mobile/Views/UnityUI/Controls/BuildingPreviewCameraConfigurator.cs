/*
 * Moves a camera holder to the centre of a building's box collider. Among the direct children of
 * the given object, the first active child that has a BoxCollider in its hierarchy decides the
 * point. Nothing happens while the configurator is inactive in the hierarchy, and on enable it
 * scans its own object.
 */
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls
{
  public class BuildingPreviewCameraConfigurator : MonoBehaviour
  {
    public GameObject CameraHolder;

    protected void OnEnable()
    {
      this.ProcessLoadedBuilding(this.gameObject);
    }

    public void ProcessLoadedBuilding(GameObject go)
    {
      if (go == null || !this.gameObject.activeInHierarchy)
        return;
      foreach (Transform child in go.transform)
      {
        if (child.gameObject.activeSelf)
        {
          BoxCollider boxCollider = child.GetComponentInChildren<BoxCollider>();
          if (boxCollider != null && this.CameraHolder != null)
          {
            this.CameraHolder.transform.position = boxCollider.bounds.center;
            break;
          }
        }
      }
    }
  }
}
