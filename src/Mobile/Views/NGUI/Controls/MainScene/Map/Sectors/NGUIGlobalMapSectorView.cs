/*
 * Shows one map sector whose sprite comes from a skin loading binding, keeping its position and
 * alpha in step with the context. Position and skin id changes only set a dirty flag, and
 * LateUpdate then applies at most one repositioning per frame. A newly loaded skin sprite gets the
 * view's current alpha reapplied. The offset inside the cell uses the fixed sector size, and a
 * click opens the sector menu and scrolls the map to the sector.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Mobile.Views.NGUI.Controls.Bindings;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Sectors
{
    public class NGUIGlobalMapSectorView : NGUIGlobalMapItemView<GlobalMapSectorContext>
    {
        public NGUIMapSkinLoadingBinding SkinLoadingBinding;
        private bool _positionDirty;

        public override SpriteRenderer ImageRenderer
        {
            get { return SkinLoadingBinding.CurrentSkinSprite; }
        }

        public override UnityEngine.Vector2 ImageSize
        {
            // Falls back to the default sector size while no skin sprite is loaded.
            get { return SkinLoadingBinding.CurrentSkinSprite.Value != null ? SkinLoadingBinding.CurrentSkinSprite.Value.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2; }
        }

        protected override bool UpdateBindingsOnContextUpdate
        {
            get { return true; }
        }

        protected override void Bind()
        {
            Context.Position.OnChange += PositionOnChange;
            Context.SectorSkinId.OnChange += SkinOnChange;

            SkinLoadingBinding.CurrentSkinSprite.OnChange += SkinSpriteOnChange;
            // Marks the position dirty at bind time, so the first LateUpdate positions the sector.
            SkinOnChange();
        }

        protected override void Unbind()
        {
            Context.Position.OnChange -= PositionOnChange;
            Context.SectorSkinId.OnChange -= SkinOnChange;
            SkinLoadingBinding.CurrentSkinSprite.OnChange -= SkinSpriteOnChange;
        }

        private void SkinSpriteOnChange()
        {
            // A newly loaded sprite renderer is given the view's current alpha.
            if(ImageRenderer)
                ImageRenderer.SetAlpha(Alpha);
        }

        private void SkinOnChange()
        {
            PositionOnChange();
        }

        private void PositionOnChange()
        {
            // Several changes within one frame collapse into a single UpdatePosition in
            // LateUpdate.
            _positionDirty = true;
        }

        protected void LateUpdate()
        {
            // The flag stays set while there is no context, so the update runs once a context is
            // present.
            if (_positionDirty && Context != null)
            {
                UpdatePosition(Context.Position);
                _positionDirty = false;
            }
        }

        protected override void UpdatePositionBySizeOnChange()
        {
            if (Context == null) return;

            // Size changes reposition the sector right away, bypassing the dirty flag.
            UpdatePosition(Context.Position);
        }

        protected override void ApplyOffset(MapPosStruct pos)
        {
            // The offset does not depend on which skin sprite is loaded.
            SetOffset(pos, GlobalMapUtils.DefaultSectorSize, GlobalMapUtils.DefaultSectorSize);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();

            if (Context == null) return;

            MoveCallback();
            // Scrolling is skipped when the controller or holder is missing, but the menu has
            // already opened.
            if (Controller != null && Holder != null) Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition);
        }

        private void MoveCallback()
        {
            if (Context != null) Context.OpenMenu();
        }
    }
}
