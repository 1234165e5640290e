/*
 * Sets the effect color of a UIText from the chosen color of several values. An assigned Target is
 * used, or else the UIText on this GameObject. OnAwake throws if neither exists. The color goes
 * through the label's IText.EffectColor.
 */
using Assets.Core.Views.Base.Common.Bindings.UI;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    [AddComponentMenu("Braredex/Binding/Multi Text Effect Color Binding")]
    [System.Serializable]
    public class MultiTextEffectColorBinding : MultiValueBinding<Color>
    {
        public UIText Target;

        protected override void OnAwake()
        {
            if (Target == null) 
                Target = gameObject.GetComponent<UIText>();
            if (Target == null) 
                throw new System.NullReferenceException("UILabel == null");
        }

        protected override void SetNewValue(Color value)
        {
            if (Target == null) 
                return;

            Target.IText.EffectColor = value;
        }
    }
}
