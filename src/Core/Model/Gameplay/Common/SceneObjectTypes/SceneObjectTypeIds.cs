namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes
{
    /// <summary>
    /// The buildings whose bonus BuildingBonus describes in its own way, under the names of the
    /// flavour that has them: the troop factories of BuildingTypeId, the spaceport (the aerospace
    /// complex) and the bunker. The social mines and stock are buildings no BuildingTypeId names;
    /// their negative ids match no type.
    /// </summary>
    public enum SceneObjectTypeIds
    {
        TankFactory = BuildingTypeId.BuildingIdArmouredUnitsFactory,
        ArtilleryPlant = BuildingTypeId.BuildingIdArtillerySystemsCenter,
        Aerodrome = BuildingTypeId.BuildingIdAirbase,
        Spaceport = BuildingTypeId.BuildingIdAerospaceComplex,
        BunkerForResources = BuildingTypeId.BuildingIdBunker,
        SocialMines = -1,
        SocialStock = -2
    }
}
