/*
 * Cuts an InputField's text at the first line break that would exceed _maxLineCount, checking on
 * every value change. _inputField must be assigned in the inspector before Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Misc {
    [RequireComponent(typeof(InputField))]
    internal class InputLinesLimitator : MonoBehaviour {
        [SerializeField]
        private InputField _inputField;
        [SerializeField]
        private int _maxLineCount;

        private void Awake() {
            _inputField.onValueChanged.AddListener(OnChanged);
        }

        private void OnChanged(string value) {
            // Starts at 1 because text without breaks is one line, and each '\n' or '\r' counts
            // separately. With a limit of 2, "a\nb\nc" is cut at index 3 to "a\nb".
            int linesCount = 1;
            for(int i=0; i<value.Length; i++) {
                var c = value[i];
                if(c == '\n' || c == '\r') {
                    if(++linesCount > _maxLineCount) {
                        _inputField.text = value.Substring(0, i);
                        break;
                    }
                }
            }
        }
    }
}
