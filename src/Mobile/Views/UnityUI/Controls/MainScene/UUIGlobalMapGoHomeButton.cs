/*
 * Controls the global map's go-home button. It fades the button in or out with a canvas-group
 * alpha tween, sets its label, and keeps a compass element rotated against the arrow.
 */
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Common.Animations.Tweeners;
using Assets.Mobile.Views.Base.Controls.MainScene;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls.MainScene
{
  public class UUIGlobalMapGoHomeButton : GlobalMapGoHomeButtonBase
  {
    public Text Label;
    public UUITweenCanvasGroupAlpha Tween;
    public RectTransform CompasElement;
    public UUICustomEventTrigger EventTrigger;

    protected override void PlayTweener(bool reverse)
    {
      // Both the tween and the trigger must be assigned; otherwise the visibility change is
      // skipped completely.
      if (this.Tween == null || this.EventTrigger == null)
        return;
      if (reverse)
      {
        // Fading out also disables the event trigger, so the hidden button ignores input until it
        // fades back in.
        this.Tween.PlayReverse();
        this.EventTrigger.enabled = false;
      }
      else
      {
        this.Tween.Play();
        this.EventTrigger.enabled = true;
      }
    }

    protected override void SetLabelText(string value)
    {
      this.Label.text = value;
    }

    protected override void UpdateArrow(Vector3 position, float? cameraRotation = null)
    {
      base.UpdateArrow(position, cameraRotation);
      // Negating the arrow's local angles, for example (0,0,30) to (0,0,-30), cancels its rotation
      // for the compass.
      this.CompasElement.localEulerAngles = -this.Arrow.transform.localEulerAngles;
    }
  }
}
