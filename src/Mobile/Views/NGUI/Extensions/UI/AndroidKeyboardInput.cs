/*
 * Mirrors keyboard text in a UIText label: the Text setter writes both _text and the label, while
 * SetInputText copies the label's current text back into _text.
 */
using Assets.Core.Views.Base.Common.UI;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;

namespace Assets.Mobile.Views.NGUI.Extensions.UI
{
    public class AndroidKeyboardInput : AndroidKeyboardInputBase
    {
        public UIText Label;

        /// <summary>
        /// Fills Label from the same object only when no label is assigned.
        /// </summary>
        protected override void Reset()
        {
            if(!Label)
                Label = GetComponent<UIText>();
        }

        protected override void SetInputText()
        {
            if(Label)
                _text = Label.text;
        }

        public bool IsShown { get; set; }

        public override string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                if(Label)
                    Label.text = value;
            }
        }
    }
}
