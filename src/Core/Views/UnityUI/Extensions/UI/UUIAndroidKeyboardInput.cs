/*
 * Connects the keyboard input base class to a UI Text label: the Text property writes through to
 * the label, and SetInputText pulls the label's content back into the stored text.
 */
using Assets.Core.Views.Base.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    internal class UUIAndroidKeyboardInput : AndroidKeyboardInputBase
    {
        public Text Label;

        public override string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (Label)
                    Label.text = value;
            }
        }

        /// <summary>
        /// Editor reset fills Label from a Text on the same GameObject when none is assigned.
        /// </summary>
        protected override void Reset()
        {
            if(!Label)
                Label = GetComponent<Text>();
        }

        protected override void SetInputText()
        {
            if (Label)
                _text = Label.text;
        }
    }
}
