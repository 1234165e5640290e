/*
 * Prototype ids for first-deposit quests. MinPrototypeId is the base, and seventeen aggressive
 * quests follow it consecutively from base plus 1500, so AggressiveQuest1 is 61500 and
 * AggressiveQuest17 is 61516.
 */
namespace Assets.Core.Model.Gameplay.Quests
{
    public class FirstDepositeQuestId
    {
        /// <summary>
        /// UserQuestData builds its first-deposit range from this base as 60000 to 69999, so an id
        /// built on it is recognized there only if its offset stays at 9999 or below.
        /// </summary>
        public const int MinPrototypeId = 60000;
        /// <summary>
        /// Offsets run 1500 through 1516 with no gaps; all are consts, so they can appear in switch
        /// cases and in other constant expressions.
        /// </summary>
        public const int AggressiveQuest1PrototypeId = MinPrototypeId + 1500;
        public const int AggressiveQuest2PrototypeId = MinPrototypeId + 1501;
        public const int AggressiveQuest3PrototypeId = MinPrototypeId + 1502;
        public const int AggressiveQuest4PrototypeId = MinPrototypeId + 1503;
        public const int AggressiveQuest5PrototypeId = MinPrototypeId + 1504;
        public const int AggressiveQuest6PrototypeId = MinPrototypeId + 1505;
        public const int AggressiveQuest7PrototypeId = MinPrototypeId + 1506;
        public const int AggressiveQuest8PrototypeId = MinPrototypeId + 1507;
        public const int AggressiveQuest9PrototypeId = MinPrototypeId + 1508;
        public const int AggressiveQuest10PrototypeId = MinPrototypeId + 1509;
        public const int AggressiveQuest11PrototypeId = MinPrototypeId + 1510;
        public const int AggressiveQuest12PrototypeId = MinPrototypeId + 1511;
        public const int AggressiveQuest13PrototypeId = MinPrototypeId + 1512;
        public const int AggressiveQuest14PrototypeId = MinPrototypeId + 1513;
        public const int AggressiveQuest15PrototypeId = MinPrototypeId + 1514;
        public const int AggressiveQuest16PrototypeId = MinPrototypeId + 1515;
        public const int AggressiveQuest17PrototypeId = MinPrototypeId + 1516;
    }
}
