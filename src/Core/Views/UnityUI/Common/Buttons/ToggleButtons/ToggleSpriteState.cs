/*
 * Holds the four sprites a toggle button shows when highlighted, pressed, toggled or disabled, as
 * a serializable value type that is compared sprite by sprite.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Core.Views.UnityUI.Common.Buttons.ToggleButtons
{
    [Serializable]
    public struct ToggleSpriteState : IEquatable<ToggleSpriteState>
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the older field names load into this field,
        /// so existing scenes and prefabs keep their sprites; renaming a field again needs another
        /// such attribute.
        /// </summary>
        [FormerlySerializedAs("highlightedSprite")]
        [FormerlySerializedAs("m_SelectedSprite")]
        [SerializeField]
        private Sprite m_HighlightedSprite;

        [SerializeField]
        [FormerlySerializedAs("pressedSprite")]
        private Sprite m_PressedSprite;

        [FormerlySerializedAs("disabledSprite")]
        [SerializeField]
        private Sprite m_DisabledSprite;

        [SerializeField]
        [FormerlySerializedAs("toggledSprite")]
        private Sprite m_ToggledSprite;

        public Sprite highlightedSprite { get { return m_HighlightedSprite; } set { m_HighlightedSprite = value; } }
        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
        public Sprite toggledSprite { get { return m_ToggledSprite; } set { m_ToggledSprite = value; } }
        public Sprite disabledSprite { get { return m_DisabledSprite; } set { m_DisabledSprite = value; } }


        /// <summary>
        /// Uses Unity's == on each sprite, so two states are equal only when all four sprite
        /// references match.
        /// </summary>
        public bool Equals(ToggleSpriteState other)
        {
            return highlightedSprite == other.highlightedSprite && pressedSprite == other.pressedSprite && toggledSprite == other.toggledSprite && disabledSprite == other.disabledSprite;
        }
    }
}
