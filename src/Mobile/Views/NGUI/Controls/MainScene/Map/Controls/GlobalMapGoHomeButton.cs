/*
 * NGUI side of the map's home button: it starts hidden through the container alpha, appears or
 * hides by playing one alpha tween forward or in reverse, and shows its caption through the label.
 */
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls
{
    public class GlobalMapGoHomeButton : GlobalMapGoHomeButtonBase
    {
        public UIWidget Container;
        public UIText Label;
        public TweenAlpha Tween;

        protected override void Start()
        {
            base.Start();
            // Runs after base.Start, so the container stays fully transparent until the tween
            // plays.
            Container.alpha = 0;
        }

        protected override void PlayTweener(bool reverse)
        {
            if (reverse)
            {
                Tween.PlayReverse();
            }
            else
            {
                Tween.PlayForward();
            }
        }

        protected override void SetLabelText(string value)
        {
            Label.text = value;
        }
    }
}
