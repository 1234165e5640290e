namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Administrative = 0 is the default; Hidden = 100 stands apart from 0 to 9. General, the
    /// functional buildings that belong to no other group, follows BlackMarket.
    /// </summary>
    public enum BuildingGroupId : int
    {
        Administrative = 0,
        Military = 1,
        Defensive = 2,
        Resource = 3,
        DecorForSector = 4,
        DecorForWalls = 5,
        DecorForSectorAndWalls = 6,
        DecorForLand = 7,
        BlackMarket = 8,
        General = 9,

        Hidden = 100
    }
}
