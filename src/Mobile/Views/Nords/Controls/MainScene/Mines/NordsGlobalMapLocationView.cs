/*
 * Draws a mine location with the sprite from a skin-loading binding instead of UpdateSprite. Each
 * time that sprite changes, the view re-positions itself from the image size.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.Bindings;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Mines;

namespace Assets.Mobile.Views.Nords.Controls.MainScene.Mines
{
    public class NordsGlobalMapLocationView : GlobalMapLocationView
    {
        public NGUIMapSkinLoadingBinding SkinLoadingBinding;

        protected override void Bind()
        {
            // The image is set before base.Bind so it is in place when the base binding runs.
            Image = SkinLoadingBinding.CurrentSkinSprite;
            SkinLoadingBinding.CurrentSkinSprite.OnChange += SkinSpriteOnChange;
            base.Bind();
        }

        protected override void Unbind()
        {
            base.Unbind();
            SkinLoadingBinding.CurrentSkinSprite.OnChange -= SkinSpriteOnChange;
        }

        /// <summary>
        /// Restores the view's alpha on the renderer and re-positions, because ApplyOffset depends
        /// on ImageSize.
        /// </summary>
        private void SkinSpriteOnChange()
        {
            Image = SkinLoadingBinding.CurrentSkinSprite;
            if (ImageRenderer)
            {
                ImageRenderer.SetAlpha(Alpha);
            }
            UpdatePositionBySizeOnChange();
        }

        /// <summary>
        /// Left empty so only the skin binding sets the sprite.
        /// </summary>
        protected override void UpdateSprite()
        {
        }

        protected override void ApplyOffset(MapPosStruct pos)
        {
            // Width and height are truncated to whole numbers for the offset.
            SetOffset(pos, (int) ImageSize.x, (int) ImageSize.y);
        }

        protected override void UpdatePositionBySizeOnChange()
        {
            // The sprite can change before a context is bound, and then the position update is
            // skipped.
            if (Context == null) return;
            UpdatePosition(Context.Position.Value);
        }
    }
}
