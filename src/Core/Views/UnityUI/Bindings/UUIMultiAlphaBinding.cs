/*
 * Applies a bound float as alpha, either to a CanvasGroup or to a Graphic's color. If neither is
 * set, the target is looked up on this GameObject, and the CanvasGroup is preferred.
 */
using Assets.Core.Views.Base.Common.Bindings.UI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIMultiAlphaBinding: MultiValueBinding<float>
    {
        [Header("Canvas Group or Graphic")]
        public CanvasGroup CanvasGroup;
        public Graphic Graphic;


        protected override void SetNewValue(float value)
        {
            // The lookup runs only while both fields are empty. If the object has neither
            // component, it runs again on every value.
            if (CanvasGroup == null && Graphic == null)
            {
                CanvasGroup = GetComponent<CanvasGroup>();
                if (CanvasGroup == null)
                {
                    Graphic = GetComponent<Graphic>();
                }
            }
            // When both fields are assigned, only the CanvasGroup is changed and the Graphic is
            // left alone.
            if (CanvasGroup != null)
            {
                CanvasGroup.alpha = value;
            }
            else if (Graphic != null)
            {
                // Color is a struct, so it is copied, changed and assigned back. Only alpha
                // changes, and rgb are kept.
                var color = Graphic.color;
                color.a = value;
                Graphic.color = color;
            }
        }
    }
}
