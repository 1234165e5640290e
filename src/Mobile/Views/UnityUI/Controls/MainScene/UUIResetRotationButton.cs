/*
 * Turns RotationTarget to follow the map camera's yaw, measured from the yaw recorded when the
 * component subscribes. The first rotation fades a tween in. A click resets the target, tweens the
 * camera back to the recorded heading, and fades the tween out when the camera tween completes.
 */
using System;
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;
using Assets.Core.Views.UnityUI.Common.Camera;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.UnityUI.Controls.Map;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.MainScene
{
  public class UUIResetRotationButton : MonoBehaviour
  {
    public UUITweenCanvasGroupAlpha Tween;
    public Transform RotationTarget;
    private bool _isRotated;
    private float _initAngle;

    public void OnEnable()
    {
      IGlobalMapView map = MainSceneView.Modules.Map;
      // If no map exists yet, subscribing waits for the next map change.
      if (map != null)
        this.Subscribe();
      else
        MainSceneView.Modules.OnMapChanged += new Action(this.Subscribe);
    }

    public void OnDisable()
    {
      IGlobalMapView map = MainSceneView.Modules.Map;
      if (map == null)
        return;
      map.SimpleViewController.View.OnCameraRotate -= new Action(this.OnChange);
    }

    private void Subscribe()
    {
      // Unhooks itself first so that a later map change does not subscribe again.
      MainSceneView.Modules.OnMapChanged -= new Action(this.Subscribe);
      UUIGlobalMapView uuiGlobalMapView = MainSceneView.Modules.Map as UUIGlobalMapView;
      if (!(uuiGlobalMapView != null))
        return;
      uuiGlobalMapView.Controller.View.OnCameraRotate += new Action(this.OnChange);
      float y = uuiGlobalMapView.SimpleViewController.View.GetTransform().localRotation.eulerAngles.y;
      // For example, yaw 350 gives 10 and yaw 0 gives 360.
      this._initAngle = Math.Abs(360f - y);
    }

    private void OnChange()
    {
      if (this.RotationTarget == null)
        return;
      Vector3 eulerAngles = this.RotationTarget.localRotation.eulerAngles;
      eulerAngles.z = -MainSceneView.Modules.Map.SimpleViewController.View.GetTransform().localRotation.eulerAngles.y;
      // With yaw 350 and _initAngle 10 the result is -360, which equals 0, so the target looks
      // unrotated at the starting heading.
      eulerAngles.z -= this._initAngle;
      this.RotationTarget.localRotation = Quaternion.Euler(eulerAngles);
      if (!this._isRotated)
        this.PlayTweener(false);
      this._isRotated = true;
    }

    private void PlayTweener(bool reverse)
    {
      if (this.Tween == null)
        return;
      if (reverse)
        this.Tween.PlayReverse();
      else
        this.Tween.Play();
    }

    public void OnClick()
    {
      this.RotationTarget.localRotation = Quaternion.Euler(Vector3.zero);
      UniversalCamera3D camera = MainSceneView.Modules.Map.SimpleViewController.View as UniversalCamera3D;
      if (camera == null)
        return;
      Vector3 eulerAngles = camera.GetTransform().localRotation.eulerAngles;
      // Both candidates describe the same heading, and 180 - _initAngle is their midpoint, so the
      // nearer one is chosen. With _initAngle 10, yaw 200 tweens to 350 and yaw 90 tweens to -10.
      eulerAngles.y = (double) eulerAngles.y > 180.0 - (double) this._initAngle ? 360f - this._initAngle : -this._initAngle;
      camera.RotateCameraWithTweener(eulerAngles, () =>
      {
        this.PlayTweener(true);
        this._isRotated = false;
      });
    }
  }
}
