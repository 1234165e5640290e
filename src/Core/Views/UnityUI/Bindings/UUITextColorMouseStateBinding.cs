/*
 * Recolors the Text on the same object by pointer state. The hover and pressed colors show while
 * the pointer is over or pressing the text, and the color seen at Awake is restored otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings
{
    public class UUITextColorMouseStateBinding : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,  IPointerExitHandler
    {
        protected Text text;

        public Color HoverColor;
        public Color PressedColor;

        private Color _normalColor;

        protected override void Awake()
        {
            base.Awake();

            text = GetComponent<Text>();
            // Captured only once, so color changes made by other code after Awake are overwritten
            // on pointer exit.
            _normalColor = text.color;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            text.color = HoverColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            text.color = _normalColor;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            text.color = PressedColor;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // On release the text goes back to the hover color only if the pointer's current
            // raycast still hits this exact object, so releasing after dragging off shows the
            // normal color.
            if(eventData.pointerCurrentRaycast.gameObject == gameObject)
                text.color = HoverColor;
            else
                text.color = _normalColor;
        }
    }
}
