/*
 * Shows localized text fed by a dictionary binding with int keys and string values: each string
 * passed to SetNewValue is localized as a key and placed into the localized Format. Bind replaces
 * any Text set in the inspector with the one on this game object, and when that lookup finds none,
 * values are ignored.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.TextBindings
{
    public class UUIMultiLocalizeDictionaryBinding : DictionaryBinding<int, string>
    {
        [SerializeField]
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
