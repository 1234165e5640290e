using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Misc
{
    /// <summary>
    /// Holds the atlases of one kind and finds the atlas that has a sprite. The live holder of
    /// each kind is found with GetHolderByType.
    /// </summary>
    public abstract class AtlasHolderBehavior : MonoBehaviour
    {
        public enum AtlasTypes
        {
            Sector,
            GlobalMap
        }

        private static readonly Dictionary<AtlasTypes, AtlasHolderBehavior> Holders = new Dictionary<AtlasTypes, AtlasHolderBehavior>();

        public List<UIAtlas> Atlases = new List<UIAtlas>();

        public abstract AtlasTypes AtlasesType { get; }

        /// <summary>
        /// Null when no holder of that kind is alive.
        /// </summary>
        public static AtlasHolderBehavior GetHolderByType(AtlasTypes type)
        {
            AtlasHolderBehavior holder;
            return Holders.TryGetValue(type, out holder) ? holder : null;
        }

        protected void Awake()
        {
            Holders[AtlasesType] = this;
        }

        protected void OnDestroy()
        {
            AtlasHolderBehavior holder;
            if (Holders.TryGetValue(AtlasesType, out holder) && holder == this)
            {
                Holders.Remove(AtlasesType);
            }
        }

        /// <summary>
        /// The first atlas that has spriteName; null when none has it.
        /// </summary>
        public UIAtlas GetAtlas(string spriteName)
        {
            foreach (var atlas in Atlases)
            {
                if (atlas != null && atlas.GetSprite(spriteName) != null)
                {
                    return atlas;
                }
            }
            return null;
        }

        public UISpriteData GetSpriteData(string spriteName)
        {
            var atlas = GetAtlas(spriteName);
            return atlas != null ? atlas.GetSprite(spriteName) : null;
        }
    }
}
