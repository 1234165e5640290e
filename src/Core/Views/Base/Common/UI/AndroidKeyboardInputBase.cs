/*
 * Base component that opens the Android native text input and takes back its result. Open lets a
 * subclass fill _text through SetInputText, asks AndroidInputManager for a multi-line input with
 * an Ok button, passing this component as the listener, and then marks the keyboard shown with its
 * current size. OnRecieve applies the returned string for Ok and Copy and hides the input. It
 * raises OnChange only when the string differed from Text, then always raises OnButtonClick.
 * OnKeyboardSizeChange stores OffsetY only while shown and forwards every size to listeners.
 */
using System;
using UnityEngine;
using Assets.Core.Views.Base.Common.VirtualInput;

namespace Assets.Core.Views.Base.Common.UI
{
    public abstract class AndroidKeyboardInputBase : MonoBehaviour, IAndroidInputListener
    {
        public StyleType Style;
        /// <summary>
        /// Text handed to the manager on Open; subclasses set it in SetInputText.
        /// </summary>
        protected string _text;
        public event Action<int> OnKeyboardSizeChanged;
        public event Action OnChange;
        public event Action<AndroidInputButton> OnButtonClick;

        public abstract string Text
        { get; set; }

        /// <summary>
        /// Set by OnOpen and cleared by Ok or Copy; Cancel leaves it set.
        /// </summary>
        public bool IsShow { get; set; }
        /// <summary>
        /// Last keyboard size reported while the input was shown.
        /// </summary>
        public int OffsetY { get; private set; }
        /// <summary>
        /// Cleared whenever a result arrives; nothing in this class sets it to true.
        /// </summary>
        public bool Locked { get; set; }

        protected virtual void Reset()
        {
        }

        public void OnClick()
        {
            Open();
        }

        public void Open()
        {
            SetInputText();

            var button = AndroidInputButton.Ok;
            AndroidInputManager.Open(this, _text, button, AndroidInputType.MultiLine, Style);

            // The keyboard size is read right after opening and stored as OffsetY, because IsShow
            // is set first.
            OnOpen(AndroidInputManager.KeyboardSize);
        }

        protected virtual void SetInputText()
        {
        }

        public void OnRecieve(AndroidInputButton button, string str)
        {
            Locked = false;
            // Compared before Text is overwritten. For Cancel the returned string is still
            // compared, so OnChange fires if it differs even though Text is kept.
            var changed = Text != str;

            switch (button)
            {
                case AndroidInputButton.Ok:
                    Text = str;
                    // IsShow is cleared first, so the call below keeps OffsetY and only reports
                    // the last offset to listeners. Cancel leaves the text unchanged, and an
                    // unknown button throws.
                    IsShow = false;
                    OnKeyboardSizeChange(OffsetY);
                    break;
                // Copy is handled exactly like Ok.
                case AndroidInputButton.Copy:
                    Text = str;
                    IsShow = false;
                    OnKeyboardSizeChange(OffsetY);
                    break;
                case AndroidInputButton.Cancel:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("button");
            }

            if (OnChange != null && changed)
            {
                OnChange();
            }

            if (OnButtonClick != null)
            {
                OnButtonClick(button);
            }
        }

        protected void OnOpen(int size)
        {
            IsShow = true;
            OnKeyboardSizeChange(size);
        }

        public void OnKeyboardSizeChange(int size)
        {
            if (IsShow)
            {
                OffsetY = size;
            }
            if (OnKeyboardSizeChanged != null)
            {
                OnKeyboardSizeChanged(size);
            }
        }
    }
}
