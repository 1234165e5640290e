/*
 * Mirrors a slider according to a bound boolean. True makes the fill run right to left and pivots
 * the container to the right, and the thumb is flipped and pivoted to match. InvertThumbFlip
 * reverses only the thumb's side. The slider is taken from this GameObject when none is assigned,
 * and nothing happens without one.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Slider Direction Binding")]
    [Serializable]
    public class SliderDirectionBinding : BooleanBinding
    {
        public bool InvertThumbFlip;
        public UIWidget Container;
        public UISprite Thumb;
        public UISlider UiSlider;

        protected override void OnAwake()
        {
            base.OnAwake();
            if (UiSlider == null)
            {
                UiSlider = gameObject.GetComponent<UISlider>();
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (UiSlider == null)
            {
                return;
            }
            UiSlider.fillDirection = newValue ? UIProgressBar.FillDirection.RightToLeft : UIProgressBar.FillDirection.LeftToRight;

            if (Thumb != null)
            {
                var saved = Thumb.transform.localPosition;
                
                // With InvertThumbFlip set, true leaves the thumb unflipped and left-pivoted while
                // the fill still runs right to left.
                bool? flip = InvertThumbFlip ? !newValue : newValue;
                Thumb.flip = flip.Value ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
                Thumb.pivot = flip.Value ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;

                // Restoring the saved position keeps the pivot change from moving the thumb.
                Thumb.transform.localPosition = saved;
            }

            if (Container != null)
            {
                Container.pivot = newValue ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;
            }

            // Redraws the slider at once with the new fill direction.
            UiSlider.ForceUpdate();
        }
    }
}
