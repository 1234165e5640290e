/*
 * Static definition of a raid location type, found by RaidLocation.Type from its type id. It
 * supplies the kind id, names, description texts, picture and sizes along x and y.
 */
using Assets.Core.Model.Common.Localization;
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class RaidLocationType
    {
        [Json("i")]
        public RaidLocationTypeId Id;

        [Json("n")]
        public LocalizedText Name;

        [Json("d")]
        public LocalizedText Description;

        [Json("x")]
        public LocalizedText DetailDesctiption;

        [Json("k")]
        public RaidLocationKindId KindId;

        [Json("p")]
        public string PictureUrl;

        [Json("sx")]
        public int SizeX;

        [Json("sy")]
        public int SizeY;
    }
}
