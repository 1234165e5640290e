using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Map skin loader that exposes the sprite renderer of the shown skin.
    /// </summary>
    public class NGUIMapSkinLoadingBinding : MapSkinLoadingBaseBinding
    {
        /// <summary>
        /// Null until a skin is shown.
        /// </summary>
        public readonly Property<SpriteRenderer> CurrentSkinSprite = new Property<SpriteRenderer>();

        protected override void SetCurrentSkin(GameObject target)
        {
            CurrentSkinSprite.Set(target.GetComponentInChildren<SpriteRenderer>());
        }

        protected override void AddHsvHandler()
        {
        }
    }
}
