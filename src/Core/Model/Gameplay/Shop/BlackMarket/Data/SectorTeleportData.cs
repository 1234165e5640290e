/*
 * Sector teleport payload with a single Random flag.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class SectorTeleportData
    {
        [Json.Json("r")]
        public bool Random;
    }
}
