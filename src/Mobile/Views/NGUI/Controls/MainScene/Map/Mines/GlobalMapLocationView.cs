/*
 * Shows one mine location on the global map as a sprite chosen from its kind, level and dynamic
 * flag, and hides it while its context has no view data. Bind subscribes to the context's View and
 * runs ViewOnChange once. ViewOnChange shows or hides the holder, swaps the sprite and repositions
 * the item. A click opens the location menu and scrolls the map to the location.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Mines
{
    public class GlobalMapLocationView : NGUIGlobalMapItemView<GlobalMapLocationContext> 
    {
        public SpriteRenderer Image;

        protected NativeSpriteHolder SpriteHolder;

        public override SpriteRenderer ImageRenderer
        {
            get { return Image; }
        }

        public override Vector2 ImageSize
        {
            get
            {
                return Image != null ? Image.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2;
            }
        }
        
        protected override void Bind()
        {
            if (SpriteHolder == null)
            {
                // Looked up once in the parents and kept across rebinds.
                SpriteHolder = gameObject.GetComponentInParent<NativeSpriteHolder>();
            }

            Context.View.OnChange += ViewOnChange;
            // Applies the view state that is already present at bind time.
            ViewOnChange();
        }


        private void ViewOnChange()
        {
            if (Context.View.Value == null)
            {
                Holder.SetActive(false);
                return;
            }
            Holder.SetActive(true);
            // The sprite is swapped before repositioning, so any offset measured from Image.sprite
            // sees the new sprite.
            UpdateSprite();
            UpdatePosition(Context.Position);
        }

        protected virtual void UpdateSprite()
        {
            var mineKindId = Context.View.Value.Kind;
            var level = Context.View.Value.Level;
            var isDynamicMine = Context.IsDynamicMine;
            var spriteName = GlobalMapUtils.GetMineLocationSpriteName(mineKindId, level, isDynamicMine);
            Image.sprite = SpriteHolder.GetSprite(spriteName);
        }

        protected override void Unbind()
        {
            Context.View.OnChange -= ViewOnChange;
        }
        protected override void ApplyOffset(MapPosStruct pos)
        {
            var imageSprite = Image.sprite;
            var rect = imageSprite.rect;
            // The free space in the cell shrinks as the sprite's pixel rect grows, so larger mine
            // icons get less jitter.
            SetOffset(pos, (int)rect.width, (int)rect.height);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();

            if (Context == null) return;

            CallbackToggle();
            // Passes the holder's local position along with the map position.
            Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition);
        }

        protected void CallbackToggle()
        {
           
            if (Context != null)
            {
                Context.OpenMenu();
            }
        }
    }
}
