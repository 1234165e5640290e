using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.UI.Text
{
    /// <summary>
    /// A text widget: holds the text, its font size and, through IText, the effect settings it is
    /// drawn with.
    /// </summary>
    public class UIText : UIWidget
    {
        [SerializeField]
        private string _text = string.Empty;

        public int fontSize = 16;

        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        /// <summary>
        /// The text effect on this object, added the first time it is asked for.
        /// </summary>
        public UITextEffect IText
        {
            get
            {
                var effect = GetComponent<UITextEffect>();
                return effect != null ? effect : gameObject.AddComponent<UITextEffect>();
            }
        }
    }
}
