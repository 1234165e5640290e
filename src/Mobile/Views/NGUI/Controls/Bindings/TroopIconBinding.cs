/*
 * Troop icon binding that names sprites "u_<id>", or "u_<id>_p" for support troops when
 * TransparentStrategy is on. It takes the atlas from the regular or the mutant slot, depending on
 * the troop type's id.
 */
namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using System;
    using Assets.Core.Dependencies.Logging;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Core.Model.Gameplay.Troops;
    using UnityEngine;

    /// <summary>
    /// The troop icon binding.
    /// </summary>
    /// 
    [AddComponentMenu("Braredex/Bindings/Game/Troop Icon Binding")]
    public class TroopIconBinding : BaseContentIconBinding
    {
        [Serializable]
        public class Atlases
        {
            public UIAtlas RegularTroopsAtlas;

            public UIAtlas MutantTroopsAtlas;
        }
        
        public bool TransparentStrategy;

        public Atlases AtlasesParams;
        
        private UIAtlas _atlas;

        protected override void OnAwake()
        {
            // Here the base OnAwake runs before Template is set.
            base.OnAwake();
            this.Template = "u_{0}";
            // The flag is copied once at awake, so changing TransparentStrategy later does not
            // affect this setting.
            GetSceneObjectTypeById = TransparentStrategy;
        }

        protected override void SetContentFrame(long contentId)
        {
            if (this.SpriteReceiver == null)
            {
                return;
            }
            
            var template = this.Template;

            // A bound SceneObjectType is preferred; otherwise the type is looked up in static data
            // by the id cast to int.
            var type = this.SceneObjectType == null ?
                StaticData.GetObjectType((int)contentId) :
                this.SceneObjectType.Value;

            // With no known type, the sprite and atlas stay as they were.
            if (type == null)
            {
                return;
            }
            
            if (TransparentStrategy && type.TroopsInfo.SupportParameters != null)
            {
                // For example, contentId 5 with support parameters gives "u_5_p".
                template = "u_{0}_p";
            }
            
            _atlas = !CheckIfIsMutant(type) ? AtlasesParams.RegularTroopsAtlas : AtlasesParams.MutantTroopsAtlas;
            SpriteReceiver.atlas = _atlas;

            SpriteReceiver.spriteName = string.Format(template, contentId);
            SpriteReceiver.GetAtlasSprite();
        }
        
        private bool CheckIfIsMutant(SceneObjectType type)
        {
            if (type == null)
            {
                return false;
            }

            // The scene object type id is read as a TroopsTypeId to test for mutants.
            var id = (TroopsTypeId)type.Id;

            return id.IsMutant();
        }
    }
}
