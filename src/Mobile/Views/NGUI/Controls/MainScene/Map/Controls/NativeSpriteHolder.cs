using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls
{
    /// <summary>
    /// Holds engine sprites that map items below it look up by name.
    /// </summary>
    public class NativeSpriteHolder : MonoBehaviour
    {
        public List<Sprite> Sprites = new List<Sprite>();

        /// <summary>
        /// Null when no held sprite has that name.
        /// </summary>
        public Sprite GetSprite(string spriteName)
        {
            foreach (var sprite in Sprites)
            {
                if (sprite != null && sprite.name == spriteName)
                {
                    return sprite;
                }
            }
            return null;
        }
    }
}
