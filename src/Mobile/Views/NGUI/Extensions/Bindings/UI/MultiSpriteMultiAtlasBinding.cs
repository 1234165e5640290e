using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Bindings.UI;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    /// <summary>
    /// Shows the sprite name picked from Values on the UISprite on this object, taking it from the
    /// first of Atlases that holds it.
    /// </summary>
    public class MultiSpriteMultiAtlasBinding : MultiValueBinding<string>
    {
        public List<UIAtlas> Atlases;

        protected override void SetNewValue(string newValue)
        {
            var sprite = GetComponent<UISprite>();
            if (sprite == null)
            {
                return;
            }

            sprite.spriteName = newValue;
            sprite.atlas = GetUiAtlas(Atlases, newValue);
        }

        /// <summary>
        /// The first atlas holding spriteName; null when none does.
        /// </summary>
        public static UIAtlas GetUiAtlas(List<UIAtlas> atlases, string spriteName)
        {
            if (atlases == null)
            {
                return null;
            }

            foreach (var atlas in atlases)
            {
                if (atlas != null && atlas.GetSprite(spriteName) != null)
                {
                    return atlas;
                }
            }

            return null;
        }
    }
}
