/*
 * Describes a purchasable pack by its Resources price and the alliance resources it grants.
 * GetPackType reports, as combinable flags, which alliance resources the pack contains.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class AllianceResourcesPack
    {
        [JsonAttribute("t")]
        public Resources Price;

        [JsonAttribute("a")]
        public AllianceResources AllianceResources;

        public AllianceResourcePackType GetPackType()
        {
            var packType = AllianceResourcePackType.None;
            // A pack with both cash and tech points yields Cash | TechPoints, and a pack with
            // neither stays None. AllianceResources must be non-null here.
            if (AllianceResources.Cash > 0)
                packType |= AllianceResourcePackType.Cash;
            if (AllianceResources.TechPoints > 0)
                packType |= AllianceResourcePackType.TechPoints;
            return packType;
        }
    }
}
