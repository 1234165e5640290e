using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// The building a construction help request is for, at the level being built, with the
    /// requester's consulate level at creation time.
    /// </summary>
    public class AllianceHelpObjBuildingInfo
    {
        [Json("b")]
        public long BuildingId;

        [Json("l")]
        public int BuildingLevel;

        [Json("t")]
        public int BuildingTypeId;

        [Json("c")]
        public int ConsulateLevel;
    }
}
