/*
 * Switches the sprite name of a UISprite on the same object from a bound boolean: true shows
 * Texture_1 and false shows Texture_2.
 */
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/Toogle Texture Binding")]
    public class ToogleTextureBinding : BooleanBinding
    {
        public string Texture_1;
        public string Texture_2;


        private UISprite _uiSprite;

        protected override void OnAwake()
        {
            base.OnAwake();

            // Looked up once here; without a sprite, ApplyNewValue does nothing.
            _uiSprite = gameObject.GetComponent<UISprite>();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_uiSprite == null)
                return;

            _uiSprite.spriteName = newValue ? Texture_1 : Texture_2;
        }
    }
}
