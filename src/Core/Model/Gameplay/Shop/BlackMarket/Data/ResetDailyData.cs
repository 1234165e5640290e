/*
 * Reset daily payload naming the daily quest kind it refers to.
 */
using Assets.Core.Model.Gameplay.Quests.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class ResetDailyData
    {
        [Json.Json("k")]
        public DailyQuestKind DailyQuestKind;
    }
}
