/*
 * Builds a Text component's content by localizing each entry in Values and inserting the results
 * into the Format string, which goes through TextBinding.LocalizeFormat first. Localization runs
 * on every enable and at Start, and OnLocalized fires after each run. Subclasses can change the
 * format or the final string through the virtual members.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    
    public class UUIMultiLocalize : MonoBehaviour
    {
        public string Format = string.Empty;

        public List<string> Values;

        private string[] _localizedValues;

        private Text _uiLabelReceiver;

        protected virtual string LocalizedFormat
        {
            get { return TextBinding.LocalizeFormat(Format); }
        }

        public event System.Action OnLocalized;

        protected void Awake()
        {
            _uiLabelReceiver = gameObject.GetComponent<Text>();
        }

        protected void OnEnable()
        {
            if (_uiLabelReceiver != null)
                OnLocalize();
        }

        protected void Start()
        {
            if (_uiLabelReceiver != null)
                OnLocalize();
        }

        private void OnLocalize()
        {
            if (_uiLabelReceiver == null || Values == null ||
                Localizer.Instance == null)
                return;

            // The cache is resized to match Values, keeping existing entries, so a list that grows
            // or shrinks between passes still lines up by index.
            if (_localizedValues == null)
                _localizedValues = new string[Values.Count];
            else if (_localizedValues.Length != Values.Count)
                System.Array.Resize(ref _localizedValues, Values.Count);

            for (var i = 0; i < Values.Count; i++)
            {
                string value = Values[i];

                // Null or empty entries are skipped, so their slot keeps whatever it held before,
                // which is null on the first pass.
                if (!string.IsNullOrEmpty(value))
                    _localizedValues[i] = Localizer.Instance.Localize(value);
            }

            _uiLabelReceiver.text = GetCurrentValue();

            if (OnLocalized != null)
                OnLocalized();
        }

        protected virtual string GetCurrentValue()
        {
            // Each cached string is a separate format argument: Format "{0} - {1}" with Values
            // ["a", "b"] gives the two localized strings joined by " - "; null slots format as
            // empty text.
            return _localizedValues == null ? string.Empty : string.Format(LocalizedFormat, _localizedValues);
        }
    }
}
