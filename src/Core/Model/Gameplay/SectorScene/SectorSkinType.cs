/*
 * A JSON-serialized description of a sector skin type, with no behaviour of its own. It holds the
 * id and display order, a localized name and description, a price and optional defence values. It
 * also holds shop and map URLs, an offset and size, a required level, a limit count and
 * temporary-expiry data.
 */
using System;
using Json;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class SectorSkinType
    {
        public const int DefaultId = -1;

        [Json ("i")]
        public int Id;

        [Json ("n")]
        public string Name;

        [Json ("m")]
        public LocalizedText NameLocalized;

        [Json ("o")]
        public int Order;

        [Json ("p")]
        public Resources Price;

        /// <summary>
        /// Nullable, so this defence value and the next can be absent and stay null instead of 0.
        /// </summary>
        [Json ("d")]
        public int? DefenceBonusPoints;

        [Json ("di")]
        public int? DefenceIntelligencePoints;
        
        [Json ("us")]
        public string UrlShop;

        [Json ("um")]
        public string UrlMap;

        [Json ("ox")]
        public int OffsetX;

        [Json ("oy")]
        public int OffsetY;

        [Json ("sx")]
        public int SizeX;

        [Json ("sy")]
        public int SizeY;

        [Json ("rl")]
        public int RequiredLevel;

        [Json ("lc")]
        public int LimitCount;

        [Json ("tm")]
        public bool IsTemporary;

        [Json ("de")]
        public DateTime DateExpires;

        [Json ("s")]
        public int Status;

        [Json ("pt")]
        public string Description;

        [Json ("t")]
        public LocalizedText DescriptionLocalized;
    }
}
