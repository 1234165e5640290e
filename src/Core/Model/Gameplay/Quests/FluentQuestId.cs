/*
 * Static integer constants naming quest ids, referred to by value. MinPrototypeId marks 200000,
 * and the build, race and account quests sit at or above it, while the dragon quests use 6001 to
 * 6005. Many names share the same value, so code comparing against them cannot tell those names
 * apart.
 */
namespace Assets.Core.Model.Gameplay.Quests
{
    public static class FluentQuestId
    {
        /// <summary>
        /// The dragon constants at 6001 to 6005 fall below this bound.
        /// </summary>
        public const int MinPrototypeId = 200000;
        /// <summary>
        /// ResourceClickers and every other constant set to -1 hold the same value, so a check
        /// against one also matches the others.
        /// </summary>
        public const int ResourceClickers = -1;

        public const int FinishAllTutorial = -1;
        
        public const int ReinforsmentFromOberon = -1;
        public const int OberonReinforcements = -1;
        public const int TakeIntelligence = -1;
        public const int OpenDailyPrototype = -1;
        public const int OpenTowersMapId = -1;

        public const int BuyDrawing = -1;
        
        public const int BuildLogisticCenter = -1;

        public const int TroopsManagment = -1;

        public const int BuildFarm = 200101;
        public const int BuildMine = 200102;
        public const int BuildHouse = 200103;

        public const int ChooseRace = 200105;

        public const int JoinAlliance = 215002;
        public const int PowderArtifact = 215004;

        public const int UpgradeKeepLevelTwo = 200176;
        /// <summary>
        /// Each numbered pair, such as DragonBuilding and DragonBuilding2, shares one value; 6001
        /// matches both names.
        /// </summary>
        public const int DragonBuilding = 6001;
        public const int DragonBuilding2 = 6001;
        public const int BeatDragonMonster = 6002;
        public const int BeatDragonMonster2 = 6002;
        public const int ImproveDragonAbility = 6003;
        public const int ImproveDragonAbility2 = 6003;
        public const int ActivateDragon = 6004;
        public const int SetDragonName = 6005;

        public const int ChangeName = 200123;

        /// <summary>
        /// 215000 to 215004 form a second run, shared with JoinAlliance and PowderArtifact above.
        /// </summary>
        public const int CreateBraredexId = 215000;
        public const int CreateFacebookId = 215001;
        public const int SendResourcesToAllianceMate = 215003;
    }
}
