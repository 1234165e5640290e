/*
 * Filters characters as they are typed into the InputField on the same GameObject by hooking
 * onValidateInput while the component is enabled. The chosen EInputValidationType decides which
 * characters OnValidateInput rejects.
 */
using Assets.Core.Views.UnityUI.Common.Misc.InputValidation.Enum;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Misc.InputValidation
{
    [RequireComponent(typeof(InputField))]
    public class InputValidation : MonoBehaviour
    {
        private InputField _input;
        public EInputValidationType ValidationType;

        private void Awake()
        {
            _input = GetComponent<InputField>();
        }

        private void OnEnable()
        {
            // Subscribing here and removing in OnDisable keeps one registration per enable cycle.
            // Awake runs first, so _input is already set.
            _input.onValidateInput += OnValidateInput;
        }

        private void OnDisable()
        {
            _input.onValidateInput -= OnValidateInput;
        }

        /// <summary>
        /// Returning '\0' rejects the typed character. Only WithoutEmoji mode drops lone surrogate
        /// halves; every other type passes each character unchanged.
        /// </summary>
        private char OnValidateInput(string text, int charIndex, char addedChar)
        {
            switch (ValidationType)
            {
                case EInputValidationType.WithoutEmoji:
                    // Characters above U+FFFF, which include many emoji, arrive as UTF-16
                    // surrogate pairs, so both halves are rejected. Emoji inside the Basic
                    // Multilingual Plane still pass.
                    if (char.IsHighSurrogate(addedChar) || char.IsLowSurrogate(addedChar))
                    {
                        return '\0';
                    }
                    else
                    {
                        return addedChar;
                    }
                default:
                    return addedChar;
            }
        }
    }
}
