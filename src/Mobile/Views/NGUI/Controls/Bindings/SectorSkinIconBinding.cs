namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using System;

    using Assets.Core.Model;
    using Assets.Core.Model.Gameplay.SectorScene;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
    using Assets.Core.Views.Base.Common.Misc;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

    using UnityEngine;

    /// <summary>
    /// Represents a binding between game contexts and icons of sectors' scenes in map. 
    /// Icon is a visualisation of particular sector condition and displayed 
    /// according to current sector state e.g. normal one, withered one, mutant one, sector without oil, etc.
    /// </summary>
    [AddComponentMenu("Braredex/Bindings/Game/Sector Skin Icon Binding")]
    public class SectorSkinIconBinding : Binding
    {
        /// <summary>
        /// Serializable so the two atlases show up as a nested group in the inspector.
        /// </summary>
        [Serializable]
        public class Atlases
        {
            /// <summary>
            /// The first priority atlas. Sprite will be searched in this atlas as the first one.
            /// </summary>
            public UIAtlas RegularSectorAtlas;

            /// <summary>
            /// The second and last atlas containing sprites of sector sprites. 
            /// If a sprite with specified name not exists in RegularAtlas, it will be searched in this atlas.
            /// </summary>
            public UIAtlas BuyableSectorAtlas;
        }

        /// <summary>
        /// The show preview.
        /// </summary>
        public bool Preview = true;

        /// <summary>
        /// The sprite atlases to search icons in.
        /// </summary>
        public Atlases AtlasesParams;

        /// <summary>
        /// The content id.
        /// </summary>
        protected Property<int> ContentIdInt;

        protected Property<SectorSkinType> SectorSkinType;

        /// <summary>
        /// The sprite receiver.
        /// </summary>
        protected UISprite SpriteReceiver;

        /// <summary>
        /// The current widget.
        /// </summary>
        protected UIWidget Widget;

        #region Methods

        /// <summary>
        /// A missing UISprite fails loudly at Awake instead of silently showing no icon.
        /// </summary>
        protected override void OnAwake()
        {
            this.Widget = this.gameObject.GetComponent<UIWidget>();

            this.SpriteReceiver = this.gameObject.GetComponent<UISprite>();
            if (this.SpriteReceiver == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        /// <summary>
        /// Does nothing while AppModel.IsActive is false. The property at Path must yield a skin
        /// type or an int id, and a change to it triggers OnChange.
        /// </summary>
        protected override void Bind()
        {
            if (!AppModel.IsActive)
            {
                return;
            }

            var property = this.FindProperty(this.Path);
            if (property == null)
            {
                return;
            }

            var isSectorSkin = PropertiesHelper.TryGetProperty(property, out SectorSkinType);
            var isContentIdInt = PropertiesHelper.TryGetProperty(property, out ContentIdInt);

            if (!isSectorSkin && !isContentIdInt)
            {
                return;
            }

            property.OnChange += this.OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref SectorSkinType);
            this.Unsubscribe(ref ContentIdInt);
        }

        /// <summary>
        /// A non-null skin type takes precedence over the raw id. With neither, -1 reaches
        /// SetContentFrame and the sprite stays as it was.
        /// </summary>
        protected override void OnChange()
        {
            var contentId = -1;

            if (this.SectorSkinType != null && SectorSkinType.Value != null)
            {
                contentId = GlobalMapSectorsHelper.GetSectorSkin(SectorSkinType.Value.Id);
            }
            else if (this.ContentIdInt != null)
            {
                contentId = ContentIdInt;
            }

            this.SetContentFrame(contentId);

            base.OnChange();
        }

        /// <summary>
        /// Set a frame of sprite attached to current widget.
        /// </summary>
        /// <param name="contentId">
        /// The content id.
        /// </param>
        protected virtual void SetContentFrame(int contentId)
        {
            if (this.SpriteReceiver == null)
            {
                return;
            }

            var skinNames = GlobalSpriteNamesList.GetIconsNames(GlobalSpriteNamesList.IconsListType.SectorSkins);
            // contentId indexes the sector-skin names list. Values outside it leave the current
            // sprite untouched.
            if (contentId < 0 || contentId >= skinNames.Count)
            {
                return;
            }

            var spriteName = skinNames[contentId];
            if (Preview)
            {
                spriteName += "_preview";
            }

            // The atlas is switched only when both atlases are set. The regular atlas wins
            // whenever it holds the name, otherwise the buyable one is used. With one atlas unset,
            // the sprite keeps the atlas it already had.
            if (AtlasesParams.RegularSectorAtlas != null && AtlasesParams.BuyableSectorAtlas != null)
            {
                SpriteReceiver.atlas = AtlasesParams.RegularSectorAtlas.GetSprite(spriteName) == null ?
                                  AtlasesParams.BuyableSectorAtlas :
                                  AtlasesParams.RegularSectorAtlas;
            }

            this.SpriteReceiver.spriteName = spriteName;
            this.SpriteReceiver.GetAtlasSprite();
        }

        #endregion
    }
}
