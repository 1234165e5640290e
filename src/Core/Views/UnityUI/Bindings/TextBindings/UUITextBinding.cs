/*
 * Two-way text binding for a UI Text, an InputField and an Android keyboard input component, plus
 * a subclass that picks one of several formats by a bound index. Edits from the InputField or the
 * keyboard component reach the bound value through SetTextOnUpdate, and bound changes are pushed
 * to every receiver present by ApplyNewValue. The multi-format subclass wraps the value in the
 * indexed, localized format and then in Format, and re-applies it whenever the index changes.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.TextBindings
{
    public class UUITextBinding : TextBinding
    {
        public Text TextReceiver;
        public InputField InputReceiver;

        private UUIAndroidKeyboardInput _androidKeyboardInput;
        
        /// <summary>
        /// Unity also calls Reset in the editor when the component is added, and OnStart calls it
        /// again so that receivers left empty are filled from this game object at runtime.
        /// </summary>
        protected void Reset()
        {
            if (!TextReceiver)
            {
                TextReceiver = gameObject.GetComponent<Text>();
            }
            if (!InputReceiver)
            {
                InputReceiver = gameObject.GetComponent<InputField>();
            }
        }

        protected override void OnStart()
        {
            Reset();
            if (InputReceiver)
            {
                InputReceiver.onValueChanged.AddListener(OnInputTextChange);
            }
            _androidKeyboardInput = gameObject.GetComponent<UUIAndroidKeyboardInput>();
            if (_androidKeyboardInput)
            {
                _androidKeyboardInput.OnChange += OnInputTextChange;
            }
            base.OnStart();
        }

        /// <summary>
        /// Handles the keyboard component's OnChange, which carries no text, by reading the text
        /// from the component itself.
        /// </summary>
        protected void OnInputTextChange()
        {
            OnInputTextChange(_androidKeyboardInput.Text);
        }

        /// <summary>
        /// Makes one write per receiver present, so with both an InputField and a keyboard
        /// component the same text is set twice.
        /// </summary>
        protected void OnInputTextChange(string value)
        {
            if (InputReceiver != null)
            {
                SetTextOnUpdate(value);
            }
            if (_androidKeyboardInput != null)
            {
                SetTextOnUpdate(value);
            }
        }

        protected virtual void SetTextOnUpdate(string text)
        {
            IgnoreChanges = true;
            SetValue(text);
            IgnoreChanges = false;
        }

        /// <summary>
        /// Every receiver present gets the same string; no formatting is applied at this level.
        /// </summary>
        protected override void ApplyNewValue(string newValue)
        {
            if (InputReceiver != null)
            {
                InputReceiver.text = newValue;
            }

            if (_androidKeyboardInput != null)
            {
                _androidKeyboardInput.Text = newValue;
            }
            
            if (TextReceiver != null)
            {
                TextReceiver.text = newValue;
            }
        }
    }

    public class UUITextBindingWithMultiFormat : UUITextBinding
    {
        public Base.Common.Bindings.Core.BindingPath FormatIndex;

        /// <summary>
        /// This is the index into Formats, read from the FormatIndex path.
        /// </summary>
        private ViewModel.Common.Contextes.Core.Property<int> _index;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref FormatIndex);
        }

        protected override void Bind()
        {
            // The index handler is attached before base.Bind, and Unbind detaches it before
            // base.Unbind.
            _index = FindProperty<int>(FormatIndex);
            if (_index != null)
            {
                _index.OnChange += ApplyNewValueImpl;
            }
            base.Bind();
        }

        protected override void Unbind()
        {
            if (_index != null)
            {
                _index.OnChange -= ApplyNewValueImpl;
            }
            base.Unbind();
        }

        public System.Collections.Generic.List<string> Formats = new System.Collections.Generic.List<string>();

        protected override void ApplyNewValue(string newValue)
        {
            // Without an index property no format is chosen, and the value is shown as the plain
            // text binding shows it.
            if (_index == null)
            {
                base.ApplyNewValue(newValue);
                return;
            }
            // An index outside Formats logs a warning and leaves the receivers unchanged.
            if (_index.Value < 0 || _index.Value >= Formats.Count)
            {
                Debug.LogWarning("UUITextBindingWithMultiFormat. Index is out of range." , this.gameObject);
                return;
            }
            // Example: with Formats {0} coin and {0} coins, index 1, value 5 and Format {0}, the
            // result is 5 coins, assuming the formats localize to themselves.
            string format = LocalizeFormat(Formats[_index.Value]);
            string localizedFormat = string.Format(format, newValue);

            newValue = string.Format(Format, localizedFormat);
            base.ApplyNewValue(newValue);
        }

        /// <summary>
        /// Runs when the index changes and re-applies the value from _helper.GetValue() with the
        /// newly chosen format.
        /// </summary>
        private void ApplyNewValueImpl()
        {
            ApplyNewValue(_helper.GetValue());
        }
    }
}
