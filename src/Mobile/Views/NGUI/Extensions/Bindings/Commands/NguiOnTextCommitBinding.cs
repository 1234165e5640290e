/*
 * Invokes the bound command when text input is submitted. On start it takes Input and AndroidInput
 * from the same GameObject if they are unassigned. It adds OnSubmit to UIInput's onSubmit only
 * when UiInputAutoSubscribing is set, and it always listens to the Android keyboard's button
 * clicks.
 */
using Assets.Mobile.Views.NGUI.Extensions.UI;
using UnityEngine;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.VirtualInput;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Commands
{
    [AddComponentMenu("NGUI/NData/OnTextCommit Binding")]
    public class NguiOnTextCommitBinding : CommandBinding
    {
        public UIInput Input;
        public AndroidKeyboardInput AndroidInput;
        public bool UiInputAutoSubscribing = false;
        public AndroidInputButton AndroidInputButton = AndroidInputButton.Ok;

        protected override void OnStart()
        {
            base.OnStart();
            if (!Input)
            {
                Input = GetComponent<UIInput>();
            }
            if (!AndroidInput)
            {
                AndroidInput = GetComponent<AndroidKeyboardInput>();
            }

            if (Input && UiInputAutoSubscribing)
            {
                Input.onSubmit.Add(new EventDelegate(OnSubmit));
            }
            if (AndroidInput)
            {
                AndroidInput.OnButtonClick += OnButtonClick;
            }
        }

        /// <summary>
        /// Only the button chosen in AndroidInputButton, which defaults to Ok, triggers the
        /// command. Other keyboard buttons are ignored.
        /// </summary>
        protected void OnButtonClick(AndroidInputButton button)
        {
            if (button == AndroidInputButton)
            {
                OnSubmit();
            }
        }

        /// <summary>
        /// Public so the command can also be fired directly, without either input source.
        /// </summary>
        public void OnSubmit()
        {
            InvokeCommand();
        }
    }
}
