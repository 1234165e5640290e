/*
 * Treats each bound string as a localization key and writes its translation, placed into the
 * localized Format, to the Text on the same game object. The Text is looked up in Bind, and when
 * there is none, values are ignored. With the default Format the translation is shown alone.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.TextBindings
{
    public class UUIMultiLocalizeBinding : MultiValueBinding<string>
    {
        private Text _uiText;

        public string Format = "{0}";

        protected virtual string LocalizedFormat
        {
            get { return TextBinding.LocalizeFormat(Format); }
        }

        protected override void Bind()
        {
            base.Bind();

            _uiText = GetComponent<Text>();
        }

        protected override void SetNewValue(string key)
        {
            if (_uiText != null)
            {
                _uiText.text = string.Format(LocalizedFormat, Localizer.Instance.Localize(key));
            }
        }
    }
}
