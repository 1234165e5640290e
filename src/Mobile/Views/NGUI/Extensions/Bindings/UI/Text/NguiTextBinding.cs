/*
 * Binds a string both ways to the UIText, UIInput and AndroidKeyboardInput on this GameObject.
 * ApplyNewValue writes a model value to every receiver found. Edits from the input or the Android
 * keyboard come back through OnInputTextChange and SetTextOnUpdate into the model. The receivers
 * are looked up in OnStart, before base.OnStart.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Mobile.Views.NGUI.Extensions.UI;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    [AddComponentMenu("NGUI/NData/Text Binding")]
    public class NguiTextBinding : TextBinding
    {
        private UIInput _inputReceiver;
        private AndroidKeyboardInput _androidKeyboardInput;
        private UIText _labelReceiver;

        protected override void OnStart()
        {
            _labelReceiver = gameObject.GetComponent<UIText>();
            _inputReceiver = gameObject.GetComponent<UIInput>();
            
            if (_inputReceiver)
            {
                _inputReceiver.onChange.Add(new EventDelegate(OnInputTextChange));
            }
            
            _androidKeyboardInput = gameObject.GetComponent<AndroidKeyboardInput>();
            if (_androidKeyboardInput)
            {
                _androidKeyboardInput.OnChange += OnInputTextChange;
            }

            base.OnStart();
        }

        protected void OnInputTextChange()
        {
            // With both an input and an Android keyboard present, the value is set twice and the
            // keyboard's text is written last.
            if (_inputReceiver != null)
            {
                SetTextOnUpdate(_inputReceiver.value);
            }
            if (_androidKeyboardInput != null)
            {
                SetTextOnUpdate(_androidKeyboardInput.Text);
            }
        }

        protected virtual void SetTextOnUpdate(string text)
        {
            // The flag is on only while SetValue runs, marking this write as coming from the input
            // itself.
            IgnoreChanges = true;
            SetValue(text);
            IgnoreChanges = false;
        }

        /// <summary>
        /// Each present receiver gets the same text, so a label and an input on one object stay in
        /// step.
        /// </summary>
        protected override void ApplyNewValue(string newValue)
        {
            if (_inputReceiver != null)
            {
                _inputReceiver.value = newValue;
            }
            if (_androidKeyboardInput != null)
            {
                _androidKeyboardInput.Text = newValue;
            }
            if (_labelReceiver != null)
            {
                _labelReceiver.text = newValue;
            }
        }
    }
}
