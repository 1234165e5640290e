using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Core.Model.Gameplay
{
    /// <summary>
    /// Ids of the object types that the client treats specially, under the names the screens of
    /// each flavour give them. Most are buildings of BuildingTypeId under another name (the
    /// hospitals 152 and 156, the radar 138, the gem lab 151, the logistics centre 850...); the
    /// troops are the base units and their tower-defence doubles, as ConstructionData pairs them.
    /// The artifact and the roadblock are buildings no BuildingTypeId names; their negative ids
    /// match no type, so the checks for them never hold.
    /// </summary>
    public static class SceneObjectTypeId
    {
        #region Buildings

        public const int CommandCenter = BuildingTypeId.BuildingIdCommandCenter;
        public const int Embassy = BuildingTypeId.BuildingIdConsulate;
        public const int Consulate = BuildingTypeId.BuildingIdConsulate;
        public const int ResearchCenter = BuildingTypeId.BuildingIdResearchCenter;

        public const int Barracks = BuildingTypeId.BuildingIdBarracks;
        public const int BarracksArmoured = BuildingTypeId.BuildingIdArmouredUnitsFactory;
        public const int BarracksArtillery = BuildingTypeId.BuildingIdArtillerySystemsCenter;
        public const int BarracksAero = BuildingTypeId.BuildingIdAirbase;

        public const int RADAR = BuildingTypeId.BuildingIdIndustrialRadar;
        public const int RadarStation = BuildingTypeId.BuildingIdIndustrialRadar;
        public const int RadarBtn = BuildingTypeId.BuildingIdIndustrialRadar;

        /// <summary>
        /// The skill point centre, whose screen is the obelisk.
        /// </summary>
        public const int Obelisk = BuildingTypeId.BuildingIdSkillPointCenter;
        public const int Bioreactor = BuildingTypeId.BuildingIdBioreactor;

        public const int BUNKER = BuildingTypeId.BuildingIdBunker;

        /// <summary>
        /// The bunker again: its screen holds the hybridator's troops.
        /// </summary>
        public const int DarkHybridator = BuildingTypeId.BuildingIdBunker;

        public const int BUILDING_OF_THE_JEMSTONE_CRAFT = BuildingTypeId.BuildingIdGemsLab;
        public const int GemActivator = BuildingTypeId.BuildingIdGemsLab;

        public const int Hospital = BuildingTypeId.BuildingIdHospital;
        public const int HospitalA = BuildingTypeId.BuildingIdHospital;
        public const int MilitaryHospital = BuildingTypeId.BuildingIdMainHospital;
        public const int HospitalV = BuildingTypeId.BuildingIdMainHospital;

        public const int EXTRACTOR_CHAMBER = BuildingTypeId.BuildingIdExtractorRig;
        public const int STATUE = BuildingTypeId.BuildingIdWomanStatue;

        public const int ViralityGenerator = BuildingTypeId.BuildingIdLogisticsCenter;
        public const int VIRALITY_BUILDING_ID = BuildingTypeId.BuildingIdLogisticsCenter;

        public const int Dragon = BuildingTypeId.BuildingIdDragon;

        public const int ARTIFACT_COLDHEART = -1;
        public const int Roadblock = -2;

        #endregion

        #region Troops

        public const int Trooper = 1;
        public const int Dog = 2;
        public const int Spy = 13;
        public const int TrooperTowerDefense = 17;
        public const int DogTowerDefense = 18;
        public const int SpyTowerDefense = 29;

        #endregion

        #region Gems

        /// <summary>
        /// The first gem type; a gem's icon index is its type id less this.
        /// </summary>
        public const int GemCats = (int) GemTypeId.GemTypeInfantryAttack;

        #endregion
    }
}
