using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// The level of a building that help was last requested for, so the same level is not asked
    /// for twice.
    /// </summary>
    public class AllianceHelpBuildingShortInfo
    {
        [Json("b")]
        public long BuildingId;

        [Json("l")]
        public int Level;

        public AllianceHelpBuildingShortInfo()
        {
        }

        public AllianceHelpBuildingShortInfo(long buildingId, int level)
        {
            BuildingId = buildingId;
            Level = level;
        }

        public AllianceHelpBuildingShortInfo Clone()
        {
            return new AllianceHelpBuildingShortInfo(BuildingId, Level);
        }
    }
}
