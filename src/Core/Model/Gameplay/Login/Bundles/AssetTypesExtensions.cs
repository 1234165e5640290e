using System;
using UnityEngine;

namespace Assets.Core.Model.Gameplay.Login.Bundles
{
    public static class AssetTypesExtensions
    {
        /// <summary>
        /// The engine type an asset of this kind loads as. Scenes are not loaded as objects.
        /// </summary>
        public static Type ToType(this Asset.Types type)
        {
            switch (type)
            {
                case Asset.Types.GameObject:
                    return typeof(GameObject);
                case Asset.Types.Texture:
                    return typeof(Texture2D);
                case Asset.Types.Sprite:
                    return typeof(Sprite);
                default:
                    throw new ArgumentOutOfRangeException("type", type, "Not loaded as an object");
            }
        }
    }
}
