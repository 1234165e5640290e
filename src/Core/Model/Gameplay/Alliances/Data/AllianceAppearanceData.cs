/*
 * Appearance strings of an alliance: short name, description, extended description and logo.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceAppearanceData
    {
        [Json("s")]
        public string ShortName;
        [Json("d")]
        public string Description;
        [Json("e")]
        public string ExtendedDescription;
        [Json("f")]
        public string Logo;
    }
}
