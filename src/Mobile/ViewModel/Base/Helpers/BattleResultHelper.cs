/*
 * Decides whether a battle result may be shown. The player's initial troops must pass the group-id
 * check, and so must either the opponent's initial troops or their losses.
 */
using System.Linq;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class BattleResultHelper
    {
        public static bool BattleCanBeShown(BattleResult br)
        {
            bool playerTroopsContainsRobots = br.TroopsInitial != null && !br.TroopsInitial.IsEmpty &&
                                              IsContainsRobots(br.TroopsInitial);
            bool enemyTroopsContainsRobots =
                (br.OpponentTroopsInitial != null && !br.OpponentTroopsInitial.IsEmpty &&
                 IsContainsRobots(br.OpponentTroopsInitial)) ||
                (br.OpponentTroopsLosses != null && !br.OpponentTroopsLosses.IsEmpty &&
                 IsContainsRobots(br.OpponentTroopsLosses));

            return playerTroopsContainsRobots && enemyTroopsContainsRobots;
        }

        private static bool IsContainsRobots(Troops troops)
        {
            // Only the first entry with group id below 8 is tested. If none matches,
            // FirstOrDefault gives a default pair whose Value is zero, so the result is false.
            return troops.CountByType.FirstOrDefault(pair => (int)StaticData.GetObjectType(pair.Key).TroopsInfo.GroupId < 8).Value > 0;
        }
    }
}
