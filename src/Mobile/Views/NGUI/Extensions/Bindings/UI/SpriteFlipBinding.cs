/*
 * Sets or clears one flip axis on this GameObject's UISprite from a bound boolean while keeping
 * any flip on the other axis. The sprite must exist at OnAwake, which throws otherwise.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Sprite Flip Binding")]
    internal class SpriteFlipBinding : BooleanBinding
    {
        /// <summary>
        /// Chooses which axis the bound value controls.
        /// </summary>
        public enum FlipDirection 
        { 
            Horizontally,
            Vertically,
        }
        public FlipDirection Direction;

        protected UISprite Sprite;

        protected override void OnAwake()
        {
            Sprite = gameObject.GetComponent<UISprite>();
            if (Sprite == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            // Each case rebuilds the flip from the current state: true adds the chosen axis and
            // false removes it. For example, with Direction Horizontally, a sprite at Vertically
            // becomes Both on true and stays Vertically on false. Also, Both with Direction
            // Vertically becomes Horizontally on false.
            switch (Sprite.flip)
            {
                case UIBasicSprite.Flip.Nothing:
                    Sprite.flip = Direction == FlipDirection.Horizontally
                        ? (newValue ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing)
                        : (newValue ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing);
                    break;
                case UIBasicSprite.Flip.Horizontally:
                    Sprite.flip = Direction == FlipDirection.Horizontally
                        ? (newValue ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing)
                        : (newValue ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Horizontally);
                    break;
                case UIBasicSprite.Flip.Vertically:
                    Sprite.flip = Direction == FlipDirection.Horizontally
                        ? (newValue ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Vertically)
                        : (newValue ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing);
                    break;
                case UIBasicSprite.Flip.Both:
                    Sprite.flip = Direction == FlipDirection.Horizontally
                        ? (newValue ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Vertically)
                        : (newValue ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Horizontally);
                    break;
                default:
                    // Reached only if the sprite holds a flip value outside the four handled ones.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
