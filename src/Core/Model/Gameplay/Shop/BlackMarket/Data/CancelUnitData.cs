/*
 * Empty marker type; a non-null instance marks an item as a cancel unit offer.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class CancelUnitData
    {
    }
}
