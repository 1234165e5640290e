/*
 * Button that applies its sprite-swap sprites to a list of Images instead of a single target
 * graphic. Awake forces the SpriteSwap transition mode. Every state change maps the state to a
 * sprite from spriteState and writes it as the override sprite on each listed Image.
 */
namespace Assets.Core.Views.UnityUI.Common.Buttons
{
    using Assets.Core.Model.Common.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class UUIMultiSpriteButton : UUIHoverButton
    {
        public List<Image> Targets;

        protected override void Awake()
        {
            // Set before base.Awake so the base setup already runs with this transition mode.
            transition = Transition.SpriteSwap;
            base.Awake();
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // Replaces the base transition entirely; the instant flag is ignored, and the swap
            // always happens immediately.
            SpriteSwap(GetSprite(state));
        }

        private Sprite GetSprite(SelectionState state)
        { 
            switch (state)
            {
                case SelectionState.Highlighted:
                    return spriteState.highlightedSprite;
                case SelectionState.Pressed:
                    return spriteState.pressedSprite;
                case SelectionState.Disabled:
                    return spriteState.disabledSprite;
                // Normal and any other state give null, which clears the override so each Image
                // falls back to its own sprite.
                default:
                    return null;
            }
        }

        private void SpriteSwap(Sprite newSprite)
        {
            if (Targets.IsNullOrEmpty())
            {
                return;
            }

            foreach (var target in Targets)
            {
                if (target != null)
                {
                    target.overrideSprite = newSprite;
                }
                else
                {
                    // A null entry is logged on every transition and skipped, and the remaining
                    // Images are still updated.
                    Debug.LogError("Empty Image field", gameObject);
                }
            }
        }
    }
}
