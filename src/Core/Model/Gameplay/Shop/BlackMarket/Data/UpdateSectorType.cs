/*
 * Sector update actions: Rename is 1, SetAvatar 2 and SelectCharacter 3; 0 is not a member.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public enum UpdateSectorType
    {
        Rename = 1,
        SetAvatar,
        SelectCharacter,
    }
}
