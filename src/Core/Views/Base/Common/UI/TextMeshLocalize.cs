/*
 * Replaces a TextMesh's text with the localized string for Key on enable and on start, then raises
 * OnLocalized.
 */
using System;
using Assets.Core.Model.Common.Localization;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.UI
{
    public class TextMeshLocalize : MonoBehaviour
    {
        public string Key;
        private TextMesh _text;
        public event Action OnLocalized;

        protected void Awake()
        {
            _text = GetComponent<TextMesh>();
        }

        /// <summary>
        /// On first activation both OnEnable and Start run after Awake, so the text is localized
        /// twice with the same key.
        /// </summary>
        protected void OnEnable()
        {
            if (_text != null)
            {
                OnLocalize();
            }
        }

        protected void Start()
        {
            if (_text != null)
            {
                OnLocalize();
            }
        }

        public void OnLocalize()
        {
            if (_text == null)
            {
                return;
            }
            // An empty Key is taken from the text before it is translated, so later calls keep
            // using the original key instead of the translated text.
            if (string.IsNullOrEmpty(Key) && _text != null)
            {
                Key = _text.text;
            }
            // With no Localizer instance the text stays unchanged, but OnLocalized still fires.
            if (!string.IsNullOrEmpty(Key) && Localizer.Instance != null)
            {
                _text.text = Localizer.Instance.Localize(Key);
            }
            if (OnLocalized != null)
            {
                OnLocalized();
            }
        }
    }
}
