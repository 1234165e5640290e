/*
 * Recolors the Text on this object to follow the mouse state. Hover and press colors come from the
 * inspector, and the text's own color, captured at Awake, serves as the normal color.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Assets.Core.Views.UnityUI.Common.Mouse
{
    public class UUIMouseStateTextColorBinding : UUIMouseStateBinding
    {
        public Color HoverColor;
        public Color PressedColor;

        private Text _text;
        private Color _normalColor;

        protected override void Awake()
        {
            base.Awake();
            _text = GetComponent<Text>();
            _normalColor = _text.color;
        }

        protected override void OnOver(PointerEventData eventData)
        {
            _text.color = HoverColor;
        }

        protected override void OnExit(PointerEventData eventData)
        {
            _text.color = _normalColor;
        }

        protected override void OnUp(PointerEventData eventData)
        {
            // On release the color depends on where the pointer is: still over gives HoverColor,
            // and outside restores the normal color.
            _text.color = IsOver ? HoverColor : _normalColor;
        }

        protected override void OnDown(PointerEventData eventData)
        {
            _text.color = PressedColor;
        }
    }
}
