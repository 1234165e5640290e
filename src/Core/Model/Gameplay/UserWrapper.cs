/*
 * Owns one user's data together with one wrapper per gameplay area, all created once in the
 * constructor and held in readonly fields. Wrappers receive the User, this aggregate, or specific
 * sibling wrappers, which is why the order of assignments is significant. UserReadGuard locks a
 * UserWrapper instance with Monitor and exposes its fields, so this object is the unit of locking
 * for the whole user model.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Bluelight;
using Assets.Core.Model.Gameplay.Character;
using Assets.Core.Model.Gameplay.Clan;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.Gems;
using Assets.Core.Model.Gameplay.Gifts;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Inventory;
using Assets.Core.Model.Gameplay.LoyalityProgram;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Occupation;
using Assets.Core.Model.Gameplay.PromotionOffers;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Raids;
using Assets.Core.Model.Gameplay.ResourcesConversion;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.SectorScene.Treasure;
using Assets.Core.Model.Gameplay.SessionChest;
using Assets.Core.Model.Gameplay.Shop;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Stats;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Triggers;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Vip;
using Assets.Core.Model.Gameplay.Wisdom;

namespace Assets.Core.Model.Gameplay
{
    public class UserWrapper
    {
        /// <summary>
        /// Not checked for null here; UserReadGuard still opens, with null game and social data,
        /// but its Id property throws.
        /// </summary>
        public readonly User User;
        /// <summary>
        /// The reference is readonly, but the list itself can still be changed by any code holding
        /// it; UserReadGuard hands out this same list through FriendIds.
        /// </summary>
        public readonly List<long> FriendIds;

        public readonly ResourceWrapper Resources;
        public readonly MessageWrapper Messages;
        public readonly KnownUserWrapper KnownUsers;
        public readonly SectorWrapper Sector;
        public readonly DrawingWrapper Drawings;
        public readonly WorkerWrapper Workers;
        public readonly ResearcherWrapper Researchers;
        public readonly StatsWrapper Stats;
        public readonly GlobalEventsWrapper GlobalEvents;
        public readonly QuestWrapper Quests;
        public readonly TechnologyWrapper Technologies;
        public readonly TroopsWrapper Troops;
        public readonly UnitWrapper Units;
        public readonly ShopWrapper Shop;
        public readonly ConstructionWrapper Construction;
        public readonly ExperienceWrapper Experience;
        public readonly LocationWrapper Locations;
        public readonly NormalizationWrapper Normalization;
        /// <summary>
        /// This field is named Raid here but UserReadGuard exposes it as Raids.
        /// </summary>
        public readonly RaidWrapper Raid;
        public readonly AllianceWrapper Alliance;
        public readonly BlackMarketWrapper BlackMarket;
        public readonly SkillWrapper Skills;
        public readonly GameSettingsWrapper GameSettings;
        public readonly NotificationsWrapper Notifications;
        public readonly LoyalityProgramWrapper LoyalityProgram;
        public readonly VipWrapper Vip;
        public readonly InvitationWrapper Invitation;
        public readonly GemWrapper Gem;
        public readonly ChatSettingsWrapper ChatSettings;
        public readonly SessionChestWrapper SessionChest;

        public readonly MapWrapper Map;
        public readonly InventoryWrapper Inventory;
        public readonly InventoryDestroyerWrapper InventoryDestroyers;
        public readonly BuyingWrapper Buying;
        public readonly CharacterWrapper Character;
        public readonly EffectWrapper Effect;
        public readonly ResourcesConversionWrapper ResourcesConversion;
        public readonly BluelightWrapper Bluelight;
        public readonly DragonWrapper Dragon;
        public readonly GiftsWrapper Gifts;
        public readonly TriggerWrapper Triggers;
        public readonly ExternalBuildingsWrapper ExternalBuildings;
        public readonly OccupationWrapper Occupation;
        public readonly WisdomWrapper Wisdom;
        public readonly UserPromotionWrapper Promotions;
        public readonly TreasureWrapper Treasure;
        /// <summary>
        /// Clan is the only wrapper here that has no property on UserReadGuard.
        /// </summary>
        public readonly ClanWrapper Clan;

        /// <summary>
        /// Construction order matters. Wrappers given another wrapper directly need it built first:
        /// Locations needs Sector, SessionChest needs Notifications, Inventory needs Technologies,
        /// ResourcesConversion needs Resources, Notifications and Effect, Dragon needs Effect,
        /// Resources and GlobalEvents, and ExternalBuildings reads Effect, Sector, Resources and
        /// Units from this. Wrappers given this receive it while later fields are still null, so
        /// their constructors must not read those fields.
        /// </summary>
        public UserWrapper(User user, List<long> friendIds)
        {
            User = user;
            FriendIds = friendIds;

            // Resources has no dependencies and is built first, ahead of ResourcesConversion and
            // Dragon, which receive it directly.
            Resources = new ResourceWrapper(user);
            Messages = new MessageWrapper(user);
            // KnownUsers and Sector receive this while almost every other field is still null.
            KnownUsers = new KnownUserWrapper(user, this);
            Sector = new SectorWrapper(user, this);
            Drawings = new DrawingWrapper(user);
            Workers = new WorkerWrapper(user, this);
            Stats = new StatsWrapper(user);
            // GlobalEvents takes only the aggregate, not the User, and must exist before Dragon is
            // built.
            GlobalEvents = new GlobalEventsWrapper(this);
            Quests = new QuestWrapper(user, this);
            // Technologies must be built before Inventory, which takes it directly.
            Technologies = new TechnologyWrapper(user, this);
            Researchers = new ResearcherWrapper(user, this);
            Troops = new TroopsWrapper(user, this);
            Units = new UnitWrapper(user, this);
            Shop = new ShopWrapper(user, this);
            Construction = new ConstructionWrapper(user);
            Experience = new ExperienceWrapper(user, this);
            // Sector is already assigned at this point, so Locations gets a real instance rather
            // than null.
            Locations = new LocationWrapper(user, Sector);
            Normalization = new NormalizationWrapper(user);
            Raid = new RaidWrapper(user, this);
            Alliance = new AllianceWrapper(user, this);
            BlackMarket = new BlackMarketWrapper(user, this);
            Skills = new SkillWrapper(user);
            GameSettings = new GameSettingsWrapper(user);
            // Notifications must be built before SessionChest and ResourcesConversion, which take
            // it directly.
            Notifications = new NotificationsWrapper(user, this);
            LoyalityProgram = new LoyalityProgramWrapper(user);
            Vip = new VipWrapper(user, this);
            Invitation = new InvitationWrapper(user);
            Gem = new GemWrapper(user);
            ChatSettings = new ChatSettingsWrapper(user);
            // A sibling passed directly is captured as a value at call time, so had SessionChest
            // been built before Notifications, it would hold null permanently.
            SessionChest = new SessionChestWrapper(user, Notifications);

            Map = new MapWrapper(user);
            Inventory = new InventoryWrapper(user, Technologies);
            InventoryDestroyers = new InventoryDestroyerWrapper(user, this);
            Buying = new BuyingWrapper(user, this);
            Character = new CharacterWrapper(user);
            // Effect is built late in the list, just before its two direct consumers,
            // ResourcesConversion and Dragon.
            Effect = new EffectWrapper(user);
            ResourcesConversion = new ResourcesConversionWrapper(user, Resources, Notifications, Effect);
            Bluelight = new BluelightWrapper(user);
            Dragon = new DragonWrapper(user, Effect, Resources, GlobalEvents);
            Gifts = new GiftsWrapper(user);
            Triggers = new TriggerWrapper(user);
            ExternalBuildings = new ExternalBuildingsWrapper(user, this);
            Occupation = new OccupationWrapper(user);
            Wisdom = new WisdomWrapper(user);
            Promotions = new UserPromotionWrapper(user, this);
            Treasure = new TreasureWrapper(user);
            // Clan is built last, so no other wrapper's constructor can see it through this.
            Clan = new ClanWrapper(user);
        }
    }
}
