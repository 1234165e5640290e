/*
 * Defines a write-access scope over one user's data, built on UserReadGuard and passing its
 * constructor flags to that base. Each property forwards to the matching member of the held
 * UserWrapper, exposing one domain wrapper per game area. A thread-static field records the first
 * guard opened on each thread as Current, and Dispose clears it only when this guard is that one.
 * Two methods apply full server refreshes to the user game data and the alliance, handing this
 * guard along with the data.
 */
namespace Assets.Core.Model.Gameplay {
    using System;
    using Assets.Core.Model.Gameplay.Alliances;
    using Assets.Core.Model.Gameplay.Bluelight;
    using Assets.Core.Model.Gameplay.Chat;
    using Assets.Core.Model.Gameplay.Clan;
    using Assets.Core.Model.Gameplay.Dragon;
    using Assets.Core.Model.Gameplay.Effects;
    using Assets.Core.Model.Gameplay.ExternalSlots;
    using Assets.Core.Model.Gameplay.Gems;
    using Assets.Core.Model.Gameplay.Gifts;
    using Assets.Core.Model.Gameplay.Inventory;
    using Assets.Core.Model.Gameplay.Invitation;
    using Assets.Core.Model.Gameplay.LoyalityProgram;
    using Assets.Core.Model.Gameplay.Map;
    using Assets.Core.Model.Gameplay.Messages;
    using Assets.Core.Model.Gameplay.Misc;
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
    using Assets.Core.Model.Network.GameServer.Dto;
    using Character;
    using Locations;

    public sealed class UserEditGuard : UserReadGuard {
        /// <summary>
        /// Each thread has its own value, starting as null, so guards on different threads never
        /// see each other as Current.
        /// </summary>
        [ThreadStatic]
        private static UserEditGuard _current;

        /// <summary>
        /// Only the first guard created on a thread while none is current becomes Current; guards
        /// opened inside it leave Current pointing at the outer one.
        /// </summary>
        public UserEditGuard(UserWrapper wrapper, Boolean allowNestedContext = false, Boolean tryEnter = false) : base(wrapper, allowNestedContext, tryEnter) {
            if (_current == null) {
                _current = this;
            }
        }

        /// <summary>
        /// Properties read through Wrapper on every access and cache nothing, so they always
        /// reflect whatever the wrapper holds at that moment.
        /// </summary>
        public ResourceWrapper Resources {
            get { return this.Wrapper.Resources; }
        }

        public MessageWrapper Messages {
            get { return this.Wrapper.Messages; }
        }

        public KnownUserWrapper KnownUsers {
            get { return this.Wrapper.KnownUsers; }
        }

        public SectorWrapper Sector {
            get { return this.Wrapper.Sector; }
        }

        public DrawingWrapper Drawings {
            get { return this.Wrapper.Drawings; }
        }

        public WorkerWrapper Workers {
            get { return this.Wrapper.Workers; }
        }

        public ResearcherWrapper Researchers {
            get { return this.Wrapper.Researchers; }
        }

        public SkillWrapper Skills {
            get { return this.Wrapper.Skills; }
        }

        public StatsWrapper Stats {
            get { return this.Wrapper.Stats; }
        }

        public GlobalEventsWrapper GlobalEvents {
            get { return this.Wrapper.GlobalEvents; }
        }

        public QuestWrapper Quests {
            get { return this.Wrapper.Quests; }
        }

        public TechnologyWrapper Technologies {
            get { return this.Wrapper.Technologies; }
        }

        public TroopsWrapper Troops {
            get { return this.Wrapper.Troops; }
        }

        public UnitWrapper Units {
            get { return this.Wrapper.Units; }
        }

        public ShopWrapper Shop {
            get { return this.Wrapper.Shop; }
        }

        public LocationWrapper Locations {
            get { return this.Wrapper.Locations; }
        }

        public ConstructionWrapper Construction {
            get { return this.Wrapper.Construction; }
        }

        /// <summary>
        /// Exposed as Raids while the wrapper member is named Raid.
        /// </summary>
        public RaidWrapper Raids {
            get { return this.Wrapper.Raid; }
        }

        public AllianceWrapper Alliance {
            get { return this.Wrapper.Alliance; }
        }

        public BlackMarketWrapper BlackMarket {
            get { return this.Wrapper.BlackMarket; }
        }

        public GameSettingsWrapper GameSettings {
            get { return this.Wrapper.GameSettings; }
        }

        public NotificationsWrapper Notifications {
            get { return this.Wrapper.Notifications; }
        }

        public LoyalityProgramWrapper LoyalityProgram {
            get { return this.Wrapper.LoyalityProgram; }
        }

        public VipWrapper Vip {
            get { return this.Wrapper.Vip; }
        }

        public InvitationWrapper Invitation {
            get { return this.Wrapper.Invitation; }
        }

        public GemWrapper Gem {
            get { return this.Wrapper.Gem; }
        }

        public ChatSettingsWrapper ChatSettings {
            get { return this.Wrapper.ChatSettings; }
        }

        public SessionChestWrapper SessionChest {
            get { return this.Wrapper.SessionChest; }
        }

        public MapWrapper Map {
            get { return Wrapper.Map; }
        }

        public InventoryWrapper Inventory {
            get { return Wrapper.Inventory; }
        }

        public InventoryDestroyerWrapper InventoryDestroyers {
            get { return this.Wrapper.InventoryDestroyers; }
        }

        public CharacterWrapper Character {
            get { return this.Wrapper.Character; }
        }

        public EffectWrapper Effect {
            get { return this.Wrapper.Effect; }
        }

        public ResourcesConversionWrapper ResourcesConversion {
            get { return Wrapper.ResourcesConversion; }
        }

        public BluelightWrapper Bluelight {
            get { return Wrapper.Bluelight; }
        }

        public DragonWrapper Dragon {
            get { return this.Wrapper.Dragon; }
        }

        public GiftsWrapper Gifts {
            get { return this.Wrapper.Gifts; }
        }

        public TriggerWrapper Triggers {
            get { return Wrapper.Triggers; }
        }

        public ExperienceWrapper Experience {
            get { return this.Wrapper.Experience; }
        }

        public NormalizationWrapper Normalization {
            get { return this.Wrapper.Normalization; }
        }

        public ExternalBuildingsWrapper ExternalBuildings {
            get { return this.Wrapper.ExternalBuildings; }
        }

        public OccupationWrapper Occupation {
            get { return this.Wrapper.Occupation; }
        }

        public WisdomWrapper Wisdom {
            get { return this.Wrapper.Wisdom; }
        }

        public UserPromotionWrapper Promotions {
            get { return this.Wrapper.Promotions; }
        }

        public TreasureWrapper Treasure {
            get { return this.Wrapper.Treasure; }
        }

        public ClanWrapper Clan {
            get { return this.Wrapper.Clan; }
        }

        /// <summary>
        /// Returns null on a thread with no open guard, or after the guard that set it has been
        /// disposed.
        /// </summary>
        public static UserEditGuard Current {
            get { return _current; }
        }

        /// <summary>
        /// The identity check stops an inner guard's Dispose from clearing the outer guard's
        /// Current; base disposal runs in both cases.
        /// </summary>
        public override void Dispose() {
            if (_current == this) {
                _current = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Replaces the user's game data from a full refresh, passing this guard as the first
        /// argument to Update.
        /// </summary>
        public void UpdateOnFullUserRefresh(UserGameData userGameData) {
            this.Wrapper.User.GameData.Update(this, userGameData);
        }

        /// <summary>
        /// Routes a full alliance response to the alliance wrapper, again passing this guard along
        /// with the data.
        /// </summary>
        public void UpdateOnFullAllianceRefresh(AllianceResponseDto dto) {
            this.Alliance.Update(this, dto);
        }
    }
}
