/*
 * Shows one raid location on the global map, choosing its sprite from the raid type, the destroyed
 * state and the story and attacking flags. Bind subscribes to the context's View and applies it at
 * once only when the context is initialized and has no pending change. It then sets the menu alpha
 * from the controller's current zoom. A destroyed location stays visible even without view data,
 * while a location that is not destroyed but has no view is logged and hidden. A click opens the
 * raid menu and scrolls the map to the location.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Raids
{
    public class GlobalMapRaidLocationView : NGUIGlobalMapItemView<GlobalMapRaidLocationContext>
    {
        public SpriteRenderer Image;

        protected NativeSpriteHolder SpriteHolder;

        public override SpriteRenderer ImageRenderer
        {
            get { return Image; }
        }

        public override Vector2 ImageSize
        {
            // Also checks the sprite, so an image that has no sprite yet falls back to the default
            // sector size.
            get { return Image != null && Image.sprite != null ? Image.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2; }
        }

        protected override void Bind()
        {
            if (SpriteHolder == null)
            {
                SpriteHolder = gameObject.GetComponentInParent<NativeSpriteHolder>();
            }

            Context.View.OnChange += ViewOnChange;

            // Otherwise the first update comes from a later View.OnChange.
            if (Context.Initialized && !Context.NoteChanged)
                ViewOnChange();

            // The zoom-based alpha is applied at bind time, independently of the view data.
            ChangeMenuAlpha(Controller.CurrentCameraZoom.GetZoom(), Controller.CurrentCameraZoom.GetMinZoom(), Controller.CurrentCameraZoom.GetMaxZoom());
        }

        protected override void Unbind()
        {
            Context.View.OnChange -= ViewOnChange;
        }

        private void ViewOnChange()
        {
            if (Context == null)
            {
                Debug.LogError("RaidLocationBinding: Context is null", gameObject);
                return;
            }
            gameObject.name = "RaidLocation#" + Context.MapId;

            var isDestroyed = Context.IsDestroyed.Value;
            var view = Context.View.Value;

            // A destroyed location may have a null view; only one that is not destroyed needs view
            // data.
            if (!isDestroyed && view == null)
            {
                Debug.LogError("RaidLocation isn't destroyed, but View is NULL id = " + Context.MapId);
                Holder.SetActive(false);
                return;
            }

            Holder.SetActive(true);
            UpdatePosition(Context.Position);
            UpdateSprite(view);
        }

        protected virtual void UpdateSprite(GlobalMapRaidLocationContext.RaidLocationView value)
        {
            // Uses Unity's object check, so a destroyed renderer also counts as missing.
            if (!Image)
                return;
            // With no view data, the type falls back to None and both flags to false.
            var type = value != null ? (RaidLocationTypeId)value.Type : RaidLocationTypeId.None;
            var isStoryMission = value != null && value.IsStoryMission;
            var isAttacking = value != null && value.IsAttacking;

            var spriteName = type.GetRaidLocationSpriteName(Context.IsDestroyed, isStoryMission, isAttacking);
            Image.sprite = SpriteHolder.GetSprite(spriteName);
        }

        protected override void ApplyOffset(MapPosStruct pos)
        {
            // Uses the fixed sector size, as GlobalMapUtils.GetRaidLocationOffset does, so the
            // jitter does not change with the sprite.
            SetOffset(pos, GlobalMapUtils.DefaultSectorSize, GlobalMapUtils.DefaultSectorSize);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();

            if (Context == null) return;

            Context.OpenMenu();
            Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition);
        }
    }
}
