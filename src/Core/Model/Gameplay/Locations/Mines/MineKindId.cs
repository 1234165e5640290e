/*
 * Mine kinds 0 to 5 by position; Uranium = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Locations.Mines
{
    public enum MineKindId
    {
        Uranium = 0,
        Titanite,
        Money,
        GoldMoney,
        Artifact,
        Biochips,
    }

}
