/*
 * Treats the bound string as a localization key. It sets the key on this GameObject's UILocalize
 * and calls OnLocalize to refresh the text, rather than writing the string as the text.
 */
using System;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    [Serializable]
    public class NguiLocalizationKeyBinding : NguiTextBinding
    {
        private UILocalize _localize;

        protected override void OnAwake()
        {
            base.OnAwake();
            // The base OnAwake runs first, and the UILocalize lookup follows it.
            _localize = GetComponent<UILocalize>();
        }

        protected override void ApplyNewValue(string newValue)
        {
            _localize.key = newValue;
            _localize.OnLocalize();
        }
    }
}
