/*
 * Replaces a Text component's content with the localized string for a key on every enable and
 * again at Start, and raises OnLocalized after each pass.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    [RequireComponent(typeof (Text))]
    public class UUILocalize : MonoBehaviour
    {
        public string Key;

        private Text _text;

        public event System.Action OnLocalized;

        protected void Awake()
        {
            _text = GetComponent<Text>();
        }

        protected void OnEnable()
        {
            if (_text != null)
                OnLocalize();
        }

        protected void Start()
        {
            if (_text != null)
                OnLocalize();
        }

        public void OnLocalize()
        {
            if (_text == null)
                return;

            // With no key set, the text's current content becomes the key, so the authored text is
            // captured once and later passes reuse it even after the text has been replaced.
            if (string.IsNullOrEmpty(Key) && _text != null)
                Key = _text.text;

            // Without a Localizer instance the text is left as it is, but OnLocalized is still
            // raised.
            if (!string.IsNullOrEmpty(Key) && Localizer.Instance != null)
                _text.text = Localizer.Instance.Localize(Key);

            if (OnLocalized != null)
                OnLocalized();
        }
    }
}
