/*
 * Troop locations: Sector (0, the default), Bunker and EmitterConversion.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public enum TroopsLocationType
    {
        Sector,
        Bunker,
        EmitterConversion
    }
}
