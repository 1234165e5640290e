using System;

namespace Assets.Core.Model.Utils.Attributes
{
    /// <summary>
    /// Properties of a DailyQuestKind member; VipReward marks kinds rewarded only to VIP players.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DailyQuestKindAttribute : Attribute
    {
        public bool VipReward { get; set; }
    }
}
