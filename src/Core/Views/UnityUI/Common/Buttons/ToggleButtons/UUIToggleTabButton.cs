/*
 * Tab-style toggle button that swaps the override sprite on its target Image in response to
 * pointer events and its selected flag. Pointer enter and exit show the highlighted or plain
 * sprite, but only while the button is not selected. Pointer down always shows the pressed sprite.
 * Pointer up, click and the IsSelected setter go back to the toggled sprite when selected, or the
 * plain sprite otherwise. The selected look therefore survives hovering, and only a press covers
 * it briefly.
 */
namespace Assets.Core.Views.UnityUI.Common.Buttons.ToggleButtons
{
    using Assets.Core.Views.Base.Common.Buttons;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    public class UUIToggleTabButton : BaseToggleButton, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField, FormerlySerializedAs("spriteState")] protected ToggleSpriteState m_SpriteState;
        /// <summary>
        /// Only read through the image property, which casts it to Image; any other Graphic makes
        /// every transition a no-op.
        /// </summary>
        [SerializeField, FormerlySerializedAs("highlightGraphic"), FormerlySerializedAs("m_HighlightGraphic")] protected Graphic m_TargetGraphic;

        protected bool _isSelected;

        public ToggleSpriteState spriteState
        {
            get { return m_SpriteState; }
            set
            {
                if (m_SpriteState.Equals(value)) return;
                m_SpriteState = value;
            }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        /// <summary>
        /// Picks the sprite for a state and writes it as the Image's override sprite. Normal and
        /// unknown states pass null, which clears the override so the Image shows its own sprite
        /// again.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state)
        {
            Sprite newSprite;
            switch (state)
            {
                case SelectionState.Normal:
                    newSprite = null;
                    break;
                case SelectionState.Highlighted:
                    newSprite = m_SpriteState.highlightedSprite;
                    break;
                case SelectionState.Pressed:
                    newSprite = m_SpriteState.pressedSprite;
                    break;
                case SelectionState.Toggled:
                    newSprite = m_SpriteState.toggledSprite;
                    break;
                case SelectionState.Disabled:
                    newSprite = m_SpriteState.disabledSprite;
                    break;
                default:
                    newSprite = null;
                    break;
            }

            // Null when no graphic is assigned or the graphic is not an Image.
            if (image == null)
            {
                return;
            }
            image.overrideSprite = newSprite;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // While selected, hovering must not replace the toggled sprite.
            if (IsSelected) return;
            DoStateTransition(SelectionState.Highlighted);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (IsSelected) return;
            DoStateTransition(SelectionState.Normal);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            DoStateTransition(SelectionState.Pressed);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // When not selected, the pressed sprite stays until the click handler, which the event
            // system calls after pointer up, restores the plain sprite.
            if (IsSelected) DoStateTransition(SelectionState.Toggled);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicking does not flip the flag here; it only repaints from the current state, so
            // selection must change through the IsSelected setter.
            DoStateTransition(_isSelected ? SelectionState.Toggled : SelectionState.Normal);
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Assigning the flag repaints at once, so code that sets selection needs no
                // separate refresh call.
                DoStateTransition(_isSelected ? SelectionState.Toggled : SelectionState.Normal);
            }
        }
    }
}
