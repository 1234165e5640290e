/*
 * A toggle button that swaps the override sprite on its target Image as the pointer enters,
 * leaves, presses, releases and clicks. A click flips IsSelected and then shows the toggled sprite
 * or clears the override. While the button is selected, hover and exit leave the sprite alone.
 * Sprites come from a ToggleSpriteState.
 */
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Buttons.ToggleButtons
{
    public class UUIToggleButton : BaseToggleButton, 
                                   IPointerClickHandler, 
                                   IPointerDownHandler, 
                                   IPointerUpHandler, 
                                   IPointerEnterHandler,
                                   IPointerExitHandler
    {
        [FormerlySerializedAs("spriteState")]
        [SerializeField]
        protected ToggleSpriteState m_SpriteState = new ToggleSpriteState();

        [FormerlySerializedAs("m_HighlightGraphic")]
        [FormerlySerializedAs("highlightGraphic")]
        [SerializeField]
        protected Graphic m_TargetGraphic;

        protected bool _isSelected;

        public ToggleSpriteState spriteState
        {
            get
            {
                return m_SpriteState;
            }

            set
            {
                // Assigns the new set only when at least one sprite reference differs.
                if (!m_SpriteState.Equals(value))
                    m_SpriteState = value;
            }
        }

        public Image image
        {
            get
            {
                // Returns null when the target graphic isn't an Image.
                return m_TargetGraphic as Image;
            }

            set
            {
                m_TargetGraphic = value;
            }
        }

        /// <summary>
        /// Normal and unknown states map to a null override, which shows the Image's base sprite
        /// again; a state with no sprite assigned does the same, because its field is null.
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
                    newSprite = spriteState.highlightedSprite;
                    break;
                case SelectionState.Pressed:
                    newSprite = spriteState.pressedSprite;
                    break;
                case SelectionState.Toggled:
                    newSprite = spriteState.toggledSprite;
                    break;
                case SelectionState.Disabled:
                    newSprite = spriteState.disabledSprite;
                    break;
                default:
                    newSprite = null;
                    break;
            }

            // Checked after the sprite is chosen, so a missing Image simply makes every transition
            // do nothing.
            if(image == null)
                return;

            image.overrideSprite = newSprite;
        }

        #region implemented abstract members of BaseToggleButton

        /// <summary>
        /// A plain auto-property; the pointer handlers below read and flip it.
        /// </summary>
        public override bool IsSelected { get; set; }
            
        #endregion

        #region IPointerClickHandler implementation
        /// <summary>
        /// While selected, hovering and leaving keep the toggled sprite.
        /// </summary>
        public void OnPointerEnter (PointerEventData eventData)
        {
            if(!IsSelected)
                DoStateTransition (SelectionState.Highlighted);
        }
        public void OnPointerExit (PointerEventData eventData)
        {
            if (!IsSelected)
                DoStateTransition (SelectionState.Normal);
        }
        /// <summary>
        /// Pressed shows even when the button is selected, so the release and click handlers decide
        /// what follows.
        /// </summary>
        public virtual void OnPointerDown (PointerEventData eventData)
        {
            DoStateTransition (SelectionState.Pressed);
        }
        /// <summary>
        /// Only restores the toggled sprite; an unselected button keeps the pressed sprite until
        /// the click handler runs.
        /// </summary>
        public void OnPointerUp (PointerEventData eventData)
        {
            if (IsSelected)
                DoStateTransition (SelectionState.Toggled);
        }
        /// <summary>
        /// Unity sends pointer up before click. A selected button therefore shows pressed, then
        /// toggled on release, then normal as the click deselects it. An unselected button stays
        /// pressed until the click selects it and shows toggled.
        /// </summary>
        public virtual void OnPointerClick (PointerEventData eventData)
        {
            IsSelected = !IsSelected;
            DoStateTransition (IsSelected ? SelectionState.Toggled : SelectionState.Normal);
        }
        #endregion
    }
}
