namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    public enum TroopsFilterCategories
    {
        /// <summary>
        /// AllFriendly is pinned to 0; the rest count up to 13.
        /// </summary>
        AllFriendly = 0,
        ThisUserAll,
        AllyUnitsAll,
        AllyUnit,
        ThisUserInBunker,
        ThisUserInOtherSector,
        Moving,
        AllUnitsInEmitter,
        AllyUnitInEmitter,
        AlienTroops,
        AllUnitsInAllianceCity,
        AllyUnitInAllianceCity,
        AllyUnitInExternalBuilding,
        None,
    }
}
