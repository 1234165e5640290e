/*
 * Colours a UIWidget on the same object from a bound boolean: true applies FirstColor and false
 * applies SecondColor.
 */
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/Text Color Binding")]
    public class TextColorBinding : BooleanBinding
    {
        public Color FirstColor = new Vector4(1.00f, 0.95f, 0.79f, 1);
        public Color SecondColor = new Vector4(0.42f, 0.69f, 0.23f, 1);

        private UIWidget _uiLabel;

        protected override void OnAwake()
        {
            base.OnAwake();

            // The widget is looked up once here; when there is none, ApplyNewValue does nothing.
            _uiLabel = GetComponent<UIWidget>();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_uiLabel == null)
                return;
            
            _uiLabel.color = newValue ? FirstColor : SecondColor;
        }
    }
}
