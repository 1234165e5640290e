using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// Details of a report about the alliance city; UserInitiator 0 means nobody started it.
    /// </summary>
    public class AllianceCityMessageInfo
    {
        [Json("u")]
        public long UserInitiator;

        [Json("l")]
        public int CityLevel;

        [Json("t")]
        public int TechnologyId;

        [Json("r")]
        public AllianceResources AllianceResources;
    }
}
