/*
 * Shows a tab button as selected or not by swapping its sprite, outline distance, text color and
 * an extra object. Awake records the initial sprite, outline and color as the unselected look.
 * IsSelected stores the flag and applies it, and OnEnable reapplies it, so the button matches its
 * flag each time it becomes active.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Managing;

namespace Assets.Core.Views.UnityUI.Common.Buttons
{
    public class UUITabButton: BaseTabButton
    {
        [Header("Graphics for active state")] 
        public Image TargetGraphics;
        public Sprite ActiveStateSprite;

        [Space(2)]
        [Header("Text with active color")]
        public Text Text;
        public Color ActiveTextColor;

        [Header("Active outline")] [Space(2)]
        public Outline Outline;
        public Vector2 ActiveOutline;

        [Header("Extra object for active state")]
        public GameObject ActiveElement;

        private Color _initialColor;
        private Sprite _initialSprite;
        private Vector2 _initialOutline;
        private bool _inited;

        protected void Awake()
        {
            // Without these two the button stays uninitialised, and SetState does nothing for the
            // button's whole life.
            if (TargetGraphics == null || ActiveStateSprite == null)
            {
                Debug.LogError("TabButtonMilitary. Some components missing.");
                return;
            }

            // overrideSprite, not sprite, is saved and swapped, so the base sprite is left
            // untouched.
            _initialSprite = TargetGraphics.overrideSprite;

            if (Outline != null)
            {
                _initialOutline = Outline.effectDistance;
            }
            if (Text != null)
            {
                _initialColor = Text.color;
            }

            _inited = true;
        }

        protected virtual void OnEnable()
        {
            if (_inited) SetState(IsSelected);
        }

        public override bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SetState(value);
            }
        }

        protected virtual void SetState(bool state)
        {
            if (!_inited) return;

            // false restores the values captured in Awake and true applies the Active ones.
            // Outline, Text and ActiveElement are optional and are skipped when unassigned.
            TargetGraphics.overrideSprite = !state ? _initialSprite : ActiveStateSprite;

            if (Outline != null)
            {
                Outline.effectDistance = !state ? _initialOutline : ActiveOutline;
            }
            if (Text != null)
            {
                Text.color = !state ? _initialColor : ActiveTextColor;
            }

            if (ActiveElement != null)
            {
                ActiveElement.SetActive(state);
            }
        }
    }
}
