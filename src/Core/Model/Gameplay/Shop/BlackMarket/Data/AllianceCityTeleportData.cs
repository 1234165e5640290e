/*
 * Empty marker type; a non-null instance marks an item as an alliance city teleport offer.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class AllianceCityTeleportData
    {
    }
}
