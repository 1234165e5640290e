/*
 * Bonus types a quest can grant, each tied by LocKey to a localization key and always passing true
 * as the second argument. No values are written, so members are numbered in declaration order from
 * ResourcesUranium 0 to DragonPoints 14. Inserting or reordering a member shifts every value after
 * it, for example DragonPoints would no longer be 14.
 */
#region

using System;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Utils.Attributes;
using JetBrains.Annotations;

#endregion

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    [Serializable, MustBeLocalized]
    public enum QuestBonusTypeId
    {
        [LocKey("ITEM_TYPE_RESOURCES_URANIUM", true)]
        ResourcesUranium,
        
        [LocKey("ITEM_TYPE_RESOURCES_TITANIUM", true)]
        ResourcesTitanium,
        
        [LocKey("ITEM_TYPE_RESOURCES_MONEY", true)]
        ResourcesMoney,
        
        [LocKey("ITEM_TYPE_RESOURCES_GOLD_MONEY", true)]
        ResourcesGoldMoney,
        
        [LocKey("ITEM_TYPE_EXPERIENCE", true)]
        Experience,

        [LocKey("ITEM_TYPE_SKILL_POINTS", true)]
        SkillPoints,

        /// <summary>
        /// Worker and VipPoints are the only members that also carry UsesPlural, naming a separate
        /// plural key.
        /// </summary>
        [LocKey("ITEM_TYPE_WORKER", true), UsesPlural("QUEST_BONUS_WORKER_PLURAL", true)]
        Worker,

        [LocKey("ITEM_TYPE_VIP_POINTS", true), UsesPlural("QUEST_BONUS_VIPPOINTS_PLURAL", true)]
        VipPoints,

        [LocKey("ITEM_TYPE_RESOURCES_BLACK_CRYSTALS", true)]
        ResourcesBlackCrystals,
        
        [LocKey("ITEM_TYPE_RESOURCES_BIOCHIP", true)]
        ResourceBiochips,
        
        /// <summary>
        /// This key has the QUEST_BONUS_TYPE prefix, while every other member here uses ITEM_TYPE.
        /// </summary>
        [LocKey("QUEST_BONUS_TYPE_CONSTRUCTION_ITEMS", true)]
        ResourcesConstructionItems,

        [LocKey("ITEM_TYPE_DRAGON_RESOURCES_RUBY", true)] 
        DragonResourcesRuby,
        
        [LocKey("ITEM_TYPE_DRAGON_RESOURCES_JADE", true)]
        DragonResourcesJade,
        
        [LocKey("ITEM_TYPE_DRAGON_RESOURCES_OPAL", true)]
        DragonResourcesOpal,

        [LocKey("ITEM_TYPE_DRAGON_POINTS", true)]
        DragonPoints
    }
}
