namespace Assets.Mobile.ViewModel.Base.Forms.VipStatus
{
    /// <summary>
    /// The icon of a VIP bonus row. Values count up from 0 in the order the VIP level-up list shows
    /// the bonuses, with Inventory before the auto-completion and chat rows.
    /// </summary>
    public enum StatisticsResource
    {
        Capacity,
        Caravan,
        Titan,
        Uranium,
        Credits,
        Attack,
        Defence,
        Speed,
        DynamicMineSpeed,
        DailyQuest,
        AllianceQuest,
        VipDailyQuest,
        Inventory,
        AutoRepairVip,
        Chat
    }
}
