#region

using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Utils.Attributes;

#endregion

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    /// <summary>
    /// не менять имена и значения
    /// </summary>
    public enum QuestCategoryId
    {
        /// <summary>
        /// None is 0 and so the default. Values are spaced by tens with unused gaps such as 220 and
        /// 260–300. GiftBoxes and GiftDiscount (31, 32) and OneTimeDiscount (61) share their
        /// neighbour's ten.
        /// </summary>
        None = 0,
        Wizard = 5,
        WizardProgress = 6,
        Construction = 10,
        Gift = 30,
        GiftBoxes = 31,
        GiftDiscount = 32,
        Raid = 40,
        GlobalMission = 50,
        FirstDeposit = 60,
        OneTimeDiscount = 61,
        Mines = 70,
        Features = 80, 
        Treasure = 90,
        RaidStory = 100,
        Farming = 110,
        Achievement = 120,
        PvP = 130,
        Daily = 140,
        Tutorial = 150,
        Military = 160,
        Research = 170,
        BlackMarket = 180,
        VipSupport = 190,
        Tournament = 200,
        Robbery = 210,
        GlobalEventGift=230, // В Ивенте
        //при добавлении номера соответствующие изменения должны быть сделаны в чате.
        DirrectDeposit = 240,
        DynamicMine = 250,
        DragonWizard = 310,
        // Предполагается что достаточно будет одного УберКоста, таймер в квестах будет скачущий, но на статус квеста это не повлияет вообще
        DragonAbilityResearch = 320 
    }
}
