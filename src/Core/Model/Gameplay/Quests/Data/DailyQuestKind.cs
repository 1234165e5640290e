/*
 * Daily quest kinds from 1 to 3; only Vip has a DailyQuestKind attribute, with VipReward set.
 */
using Assets.Core.Model.Utils.Attributes;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public enum DailyQuestKind
    {
        Daily = 1,
        Alliance = 2,
        [DailyQuestKind(VipReward = true)] Vip = 3
    }
}
