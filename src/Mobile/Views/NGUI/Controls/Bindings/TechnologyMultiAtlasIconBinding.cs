/*
 * A technology icon that can come from any of several atlases: it builds the "t_<id>" name, then
 * lets MultiSpriteMultiAtlasBinding pick the atlas from the Atlases list by that name.
 */
namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using System.Collections.Generic;

    using Assets.Mobile.Views.NGUI.Extensions.Bindings.UI;

    using UnityEngine;

    /// <summary>
    /// Created for controlling of SpriteBinding with multiple atlases.
    /// </summary>
    [AddComponentMenu("Braredex/Bindings/Game/Technology Multi Atlas Icon Binding")]
    public class TechnologyMultiAtlasIconBinding : TechnologyIconBinding
    {
        public List<UIAtlas> Atlases;

        protected override void SetContentFrame(long contentId)
        {
            if (this.SpriteReceiver == null)
            {
                return;
            }

            this.SpriteReceiver.spriteName = string.Format(Template, contentId);
            // This runs after spriteName is set, because the atlas lookup uses that name;
            // contentId 12 is looked up as "t_12".
            this.SpriteReceiver.atlas = MultiSpriteMultiAtlasBinding.GetUiAtlas(Atlases, SpriteReceiver.spriteName);
            this.SpriteReceiver.GetAtlasSprite();
        }
    }
}
