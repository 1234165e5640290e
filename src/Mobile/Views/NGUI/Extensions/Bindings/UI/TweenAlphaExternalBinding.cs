/*
 * Fades the external activity target's widget alpha when a bound boolean changes, aiming for To on
 * true and From on false. Mode decides which directions animate; the other direction stops any
 * running tween and sets the alpha at once.
 */
using Assets.Core.Views.Base.Common.Bindings.UI.Activity;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    public class TweenAlphaExternalBinding : ActivityExternalBinding
    {
        public enum TweenMode
        {
            ForwardOnly,
            BackwordOnly,
            Both
        }

        public TweenMode Mode;
        public float From;
        public float To;
        public float Duration;

        protected override void ApplyNewValue(bool newValue)
        {
            if (ActivityTarget != null)
            {
                SetAlpha(newValue);
            }
            else
            {
                // With no target, a warning is logged and nothing changes.
                Debug.LogWarning("ActivityTarget not found", gameObject);
            }
        }

        [ContextMenu("Test")]
        protected void SetAlpha(bool newValue)
        {
            // Example: in ForwardOnly mode, true tweens to To over Duration, while false stops the
            // tweener and snaps the widget alpha to From; Both always tweens.
            if (newValue && Mode == TweenMode.BackwordOnly || !newValue && Mode == TweenMode.ForwardOnly)
            {
                var tween = Target.GetComponent<UITweener>();
                if (tween)
                {
                    tween.Stop(); 
                }

                var widget = Target.GetComponent<UIWidget>();
                if (widget)
                {
                    widget.alpha = newValue ? To : From;
                }

            }
            else
            {
                TweenAlpha.Begin(Target, Duration, newValue ? To : From);
            }
           
        }
    }

}
