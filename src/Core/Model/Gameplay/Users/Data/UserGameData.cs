using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Json;
using Assets.Core.Model.Common.SocialInteraction;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Help.Normalization;
using Assets.Core.Model.Gameplay.Alliances.Tactics.Normalization;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Clan;
using Assets.Core.Model.Gameplay.Character.Data;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.Gems.Data;
using Assets.Core.Model.Gameplay.Gifts;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Inventory;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.LoyalityProgram.Data;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Occupation;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.ResourcesConversion;
using Assets.Core.Model.Gameplay.ResourcesConversion.Data;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.SectorScene.Treasure;
using Assets.Core.Model.Gameplay.SessionChest;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Stats;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Vip;
using Assets.Core.Model.Gameplay.Vip.Data;
using Assets.Core.Model.Gameplay.Wisdom.Data;

namespace Assets.Core.Model.Gameplay.Users.Data
{
    /// <summary>
    /// A purchasable offer keyed by TypeId. Update leaves TypeId as is and takes the other three
    /// fields from the incoming copy.
    /// </summary>
    public class SpecialOffer : IUpdatable<SpecialOffer>
    {
        [JsonAttribute("i")]
        public int TypeId;

        [JsonAttribute("n")]
        public long? Number;

        [JsonAttribute("p")]
        public Resources Price;

        [JsonAttribute("d")]
        public DateTime? BuyDate;

        public void Update(UserEditGuard user, SpecialOffer other)
        {
            Number = other.Number;
            Price = other.Price;
            BuyDate = other.BuyDate;
        }

        public int CalcHash()
        {
            // Each field is folded in as hash*397 ^ field, so the result depends on field order.
            // Reordering, adding or dropping a field changes every hash and breaks the
            // client/server comparison. A null Number or BuyDate contributes 0 through
            // Nullable.GetHashCode.
            var hash = TypeId;
            hash = hash * 397 ^ Number.GetHashCode();
            hash = hash * 397 ^ BuyDate.GetHashCode();
            hash = hash * 397 ^ (Price != null ? Price.GetHashCode() : 0);
            return hash;
        }
    }

    /// <summary>
    /// Account level, experience and resources. Update fires experience and level notices only when
    /// those values actually change.
    /// </summary>
    public class UserAccount : IUpdatable<UserAccount>
    {
        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("r")]
        public Resources Resources;

        [JsonAttribute("x")]
        public long Experience;

        public void Update(UserEditGuard user, UserAccount other)
        {
            // Resources is replaced unconditionally and fires no change notice.
            Resources = other.Resources;

            // Read before Level is overwritten so OldLevel holds the pre-update value.
            var prevLevel = Level;
            // Both updates must run before the test below. Folding them into one || expression
            // would skip the level update whenever experience changed.
            var experienceChanged = UpdatableUtils.Update(ref Experience, other.Experience);
            var updateLevel = UpdatableUtils.Update(ref Level, other.Level);
            // Fires once even if both experience and level changed.
            if (experienceChanged || updateLevel)
            {
                AppModel.Social.ReportRaiting(SocialManager.Boadrs.Experience, Experience);
                user.Experience.OnChanged.Enqueue();
            }
            if (updateLevel)
            {
                AppModel.UserNotes.UpdateLevel(user.Id, Level);

                user.Experience.OldLevel = prevLevel;
                user.Experience.OnLevelChanged.Enqueue();
            }
        }

        /// <summary>
        /// Worked example: Level 5, Resources null, Experience 100 gives 5*397 ^ 0 = 1985, then
        /// 1985*397 ^ 100 = 788045 ^ 100 = 788009. Multiplication wraps silently on overflow unless
        /// the build checks arithmetic.
        /// </summary>
        public int CalcHash()
        {
            var hash = Level;
            hash = hash * 397 ^ (Resources != null ? Resources.GetHashCode() : 0);
            hash = hash * 397 ^ Experience.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// Registration, sign-in, purchase and messaging counters for the user. Also supplies the daily
    /// roll-over event for normalization.
    /// </summary>
    public class UserCommonData : INormalizable, IUpdatable<UserCommonData>
    {
        [JsonAttribute("r")]
        public DateTime RegistrationTime;

        [JsonAttribute("z")]
        public UserRegType RegType;

        [JsonAttribute("v")]
        public DateTime LastSignInTime;

        [JsonAttribute("v2")]
        public DateTime? LastSignInTimePrev;

        [JsonAttribute("ip")]
        public string LastSignInIp;

        [JsonAttribute("e")]
        public DateTime LastActivityTime;

        [JsonAttribute("u")]
        public DateTime? LastLevelUpTime;

        [JsonAttribute("i")]
        public string InviterSocialId;

        [JsonAttribute("cn")]
        public SocialInvitationNetworkId SocialInvitationNetworkId;

        [JsonAttribute("gb")]
        public int? RecievedEntryBonuses;

        [JsonAttribute("l")]
        public int LoyaltyProgramDaysLeft;

        [JsonAttribute("t")]
        public List<int> BoughtTroopKitIds;

        [JsonAttribute("k")]
        public DateTime? ResourcesKitBuyDate;

        [JsonAttribute("y")]
        public List<int> BoughtResourceKitIds;

        [JsonAttribute("o")]
        public List<SpecialOffer> SpecialOffers;

        [JsonAttribute("d")]
        public long PlayedDays;

        [JsonAttribute("g")]
        public long TotalInGameTimeMs;

        [JsonAttribute("s")]
        public List<UserSessionInfo> LastUserSessions;

        [JsonAttribute("m")]
        public int SentMineMessages;

        [JsonAttribute("c")]
        public int SentCyborgMessages;

        [JsonAttribute("a")]
        public int SentArtifactMessages;

        [JsonAttribute("q")]
        public int SentInstructions;

        [JsonAttribute("f")]
        public int SentFbPreliminaryAllianceInstructionMessages;

        [JsonAttribute("rc")]
        public bool ResetDeviceCache;

        [JsonAttribute("ll")]
        public long LastLogicSessionId;

        [JsonAttribute("nf")]
        public DateTime? NppFirstPresentationTime;

        [JsonAttribute("np")]
        public DateTime? NppLastPresentationTime;

        [JsonAttribute("nn")]
        public DateTime? NppNextPresentationTime;

        [JsonAttribute("vp")]
        public bool IsVip;

        [JsonAttribute("bc")]
        public long? BanCurseId;

        [JsonAttribute("ja")]
        public DateTime? LastJoinAcademyAskTime;

        [JsonAttribute("jc")]
        public bool JoinAcademyCompleted;

        /// <summary>
        /// Lists are taken by reference from the incoming copy, not copied element by element.
        /// </summary>
        public void Update(UserEditGuard user, UserCommonData other)
        {
            RegistrationTime = other.RegistrationTime;
            RegType = other.RegType;
            LastSignInTime = other.LastSignInTime;
            LastSignInTimePrev = other.LastSignInTimePrev;
            LastSignInIp = other.LastSignInIp;
            LastActivityTime = other.LastActivityTime;
            LastLevelUpTime = other.LastLevelUpTime;
            InviterSocialId = other.InviterSocialId;
            SocialInvitationNetworkId = other.SocialInvitationNetworkId;
            RecievedEntryBonuses = other.RecievedEntryBonuses;
            LoyaltyProgramDaysLeft = other.LoyaltyProgramDaysLeft;
            BoughtTroopKitIds = other.BoughtTroopKitIds;
            ResourcesKitBuyDate = other.ResourcesKitBuyDate;
            BoughtResourceKitIds = other.BoughtResourceKitIds;
            PlayedDays = other.PlayedDays;
            TotalInGameTimeMs = other.TotalInGameTimeMs;
            SentMineMessages = other.SentMineMessages;
            SentCyborgMessages = other.SentCyborgMessages;
            SentArtifactMessages = other.SentArtifactMessages;
            SentInstructions = other.SentInstructions;
            SentFbPreliminaryAllianceInstructionMessages = other.SentFbPreliminaryAllianceInstructionMessages;
            ResetDeviceCache = other.ResetDeviceCache;
            LastLogicSessionId = other.LastLogicSessionId;
            NppFirstPresentationTime = other.NppFirstPresentationTime;
            NppLastPresentationTime = other.NppLastPresentationTime;
            NppNextPresentationTime = other.NppNextPresentationTime;
            IsVip = other.IsVip;
            BanCurseId = other.BanCurseId;
            LastJoinAcademyAskTime = other.LastJoinAcademyAskTime;
            JoinAcademyCompleted = other.JoinAcademyCompleted;
            SpecialOffers = other.SpecialOffers;
            LastUserSessions = other.LastUserSessions;
        }

        public int CalcHash()
        {
            // Same fold as the other hashes, with one term per field in this fixed order. Lists
            // are folded through their own CalcHash, and a null list contributes 0.
            var hash = RegistrationTime.GetHashCode();
            hash = hash * 397 ^ (int) RegType;
            hash = hash * 397 ^ LastSignInTime.GetHashCode();
            hash = hash * 397 ^ LastSignInTimePrev.GetHashCode();
            hash = hash * 397 ^ (LastSignInIp != null ? LastSignInIp.GetHashCode() : 0);
            hash = hash * 397 ^ LastActivityTime.GetHashCode();
            hash = hash * 397 ^ LastLevelUpTime.GetHashCode();
            hash = hash * 397 ^ (InviterSocialId != null ? InviterSocialId.GetHashCode() : 0);
            hash = hash * 397 ^ RecievedEntryBonuses.GetHashCode();
            hash = hash * 397 ^ LoyaltyProgramDaysLeft;
            hash = hash * 397 ^ ResourcesKitBuyDate.GetHashCode();
            hash = hash * 397 ^ PlayedDays.GetHashCode();
            hash = hash * 397 ^ TotalInGameTimeMs.GetHashCode();
            hash = hash * 397 ^ SentMineMessages;
            hash = hash * 397 ^ SentCyborgMessages;
            hash = hash * 397 ^ SentArtifactMessages;
            hash = hash * 397 ^ SentInstructions;
            hash = hash * 397 ^ SentFbPreliminaryAllianceInstructionMessages;
            hash = hash * 397 ^ ResetDeviceCache.GetHashCode();
            hash = hash * 397 ^ LastLogicSessionId.GetHashCode();
            hash = hash * 397 ^ NppFirstPresentationTime.GetHashCode();
            hash = hash * 397 ^ NppLastPresentationTime.GetHashCode();
            hash = hash * 397 ^ NppNextPresentationTime.GetHashCode();
            hash = hash * 397 ^ IsVip.GetHashCode();
            hash = hash * 397 ^ BanCurseId.GetHashCode();
            hash = hash * 397 ^ LastJoinAcademyAskTime.GetHashCode();
            hash = hash * 397 ^ JoinAcademyCompleted.GetHashCode();
            hash = hash * 397 ^ (BoughtResourceKitIds != null
                ? BoughtResourceKitIds.CalcHash()
                : 0);
            hash = hash * 397 ^ (LastUserSessions != null
                ? LastUserSessions.CalcHash()
                : 0);
            hash = hash * 397 ^ (SpecialOffers != null
                ? SpecialOffers.CalcHash()
                : 0);
            hash = hash * 397 ^ (BoughtTroopKitIds != null
                ? BoughtTroopKitIds.CalcHash()
                : 0);
            return hash;
        }

        /// <summary>
        /// Schedules the daily roll-over for the midnight after the last normalization. Example:
        /// normalized at 17:30 gives next midnight 00:00 of the following day. The event is
        /// returned only once time has reached that midnight (time equal to it counts). Otherwise
        /// the result is null. AddDays throws if the normalization date is the last representable
        /// day.
        /// </summary>
        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            var normalizationTime = user.Normalization.Time;
            DateTime? nextTime = normalizationTime.AddDays(1).Date;
            // nextTime is always past the normalization time, so in practice only the second test
            // can return null.
            if (user.Normalization.Time >= nextTime || nextTime > time)
                return null;
            return new NEvent(nextTime.Value);
        }
    }

    /// <summary>
    /// One play session, as kept in LastUserSessions.
    /// </summary>
    public class UserSessionInfo
    {
        [JsonAttribute("s")]
        public DateTime StartTime;

        [JsonAttribute("t")]
        public long InGameTimeMs;
    }

    /// <summary>
    /// Root of the saved user state. Update merges a full server copy, and CalcHash produces the
    /// value compared with the server.
    /// </summary>
    public class UserGameData : IUpdatable<UserGameData>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [JsonAttribute("r")]
        public long Revision;

        [JsonAttribute("t")]
        public DateTime NormalizationTime;

        [JsonAttribute("a")]
        public UserAccount Account;

        [JsonAttribute("map")]
        public MapPos MapPos;

        [JsonAttribute("ms")]
        public MapStateId MapStateId;

        [JsonAttribute("map2")]
        public MapPos ChangingToMapPos;

        [JsonAttribute("ud")]
        public UserMapData MapData;

        [JsonAttribute("cd")]
        public UserCommonData CommonData;

        [JsonAttribute("md")]
        public UserMessageData MessageData;

        [JsonAttribute("sd")]
        public Sector Sector;

        [JsonAttribute("td")]
        public UserTroopsData TroopsData;

        [JsonAttribute("hd")]
        public TechnologyCenter TechnologyCenter;

        [JsonAttribute("dd")]
        public DrawingArchive DrawingArchive;

        [JsonAttribute("wd")]
        public UserWorldData WorldData;

        [JsonAttribute("ad")]
        public ConstructionData ConstructionData;

        [JsonAttribute("ku")]
        public KnownUsersData KnownUsersData;

        [JsonAttribute("pd")]
        public UserStatsData StatsData;

        [JsonAttribute("sk")]
        public UserCitySkinData CitySkinsData;

        [JsonAttribute("aa")]
        public UserAllianceData AllianceData;

        [JsonAttribute("qd")]
        public UserQuestData QuestData;

        [JsonAttribute("bm")]
        public UserBlackMarketData BlackMarketData;

        [JsonAttribute("ra")]
        public UserRaidData RaidData;

        [JsonAttribute("sa")]
        public UserSkillData SkillData;

        [JsonAttribute("bc")]
        public UserResourcesConversionData ResourcesConversionData;

        [JsonAttribute("gm")]
        public UserGlobalMessageData GlobalMessagesData;

        [JsonAttribute("gd")]
        public GiftUserData GiftData;

        [JsonAttribute("ed")]
        public UserGemData GemData;

        [JsonAttribute("vd")]
        public UserVipData VipData;

        [JsonAttribute("bl")]
        public UserBluelightData BluelightData;

        [JsonAttribute("lp")]
        public UserLoyalityProgramData LoyalityProgramData;

        [JsonAttribute("id")]
        public UserInvitationData InvitationData;

        [JsonAttribute("vn")]
        public UserInventoryData InventoryData;

        [JsonAttribute("ap")]
        public UserCharacterData CharacterData;

        [JsonAttribute("ch")]
        public UserSessionChestData SessionChestData;

        [JsonAttribute("u")]
        public UnityNotificationData UnityNotificationData;

        [JsonAttribute("s")]
        public UserGameSettings UserGameSettings;

        [JsonAttribute("z")]
        public UserChatSettings UserChatSettings;

        [JsonAttribute("ef")]
        public EffectData EffectData;

        [JsonAttribute("dr")]
        public UserDragonData DragonData;

        [JsonAttribute("tr")]
        public UserTriggerData TriggerData;

        [JsonAttribute("es")]
        public ExternalSlotsData ExternalSlotsData;

        [JsonAttribute("oc")]
        public UserOccupationData OccupationData;

        [JsonAttribute("ws")]
        public UserWisdomSkillsData WisdomSkillsData;

        [JsonAttribute("po")]
        public UserPromotionOfferData PromotionOfferData;

        [JsonAttribute("ts")]
        public UserTreasureData TreasureData;

        [JsonAttribute("cl")]
        public UserClanData ClanData;

        private List<INormalizable> _normalizableList;

        /// <summary>
        /// Built once and cached. The list keeps the objects these fields reference at the first
        /// call, in this order. Null fields at that moment become null entries.
        /// </summary>
        public ICollection<INormalizable> GetNormalizableList()
        {
            return _normalizableList ?? (_normalizableList = new List<INormalizable>
            {
                Sector,
                TechnologyCenter,
                TroopsFactoryNormalizable.Instance,
                WorldData,
                ConstructionData,
                CommonData,
                SkillNormalizable.Instance,
                ResourcesConversionNormalizable.Instance,
                UserVipNormalizable.Instance,
                InventoryNormalizable.Instance,
                UserEffectNormalizable.Instance,
                AbilityNormalizable.Instance,
                TroopsData,
                AllianceCityNormalizable.Instance,
                UserAllianceBonusesNormalizable.Instance,
                UserAllianceHelpNormalizable.Instance,
                ExternalSlotsNormalizable.Instance,
                OccupationNormalizable.Instance
            });
        }

        /// <summary>
        /// Revision is always taken from the refresh. The result only reports whether a
        /// normalization time came with it.
        /// </summary>
        public bool UpdateOnPartialUserRefresh(long revision, DateTime? normalizationTime)
        {
            Revision = revision;
            if (normalizationTime != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Full merge of a server copy into local state. Plain fields are copied first, then the
        /// map position, then each sub-object through user.Update. The vip notices, refresh hooks
        /// and timing check run after all data is merged, so they see the new state.
        /// </summary>
        public void Update(UserEditGuard user, UserGameData other)
        {
            var loadTimer = Stopwatch.StartNew();

            Revision = other.Revision;
            NormalizationTime = other.NormalizationTime;
            MapStateId = other.MapStateId;
            ChangingToMapPos = other.ChangingToMapPos;
            MapData = other.MapData;

            // A null incoming position keeps the current one. An equal position does nothing, so
            // no notice fires.
            if (other.MapPos != null && !other.MapPos.Equals(MapPos))
            {
                // The old position must be passed before MapPos is overwritten. When there was no
                // previous position there is nothing to swap, but the change notice still fires.
                if (MapPos != null)
                    AppModel.UserNotes.SwapMapPos(user.Id, MapPos, other.MapPos);
                MapPos = other.MapPos;
                user.Units.OnMapPosChanged.Enqueue();
            }

            user.Update(ref Account, other.Account);
            user.Update(ref CommonData, other.CommonData);
            user.Update(ref MessageData, other.MessageData);
            user.Update(ref Sector, other.Sector);
            user.Update(ref TroopsData, other.TroopsData);
            user.Update(ref TechnologyCenter, other.TechnologyCenter);
            user.Update(ref DrawingArchive, other.DrawingArchive);
            user.Update(ref WorldData, other.WorldData);
            user.Update(ref ConstructionData, other.ConstructionData);
            user.Update(ref KnownUsersData, other.KnownUsersData);
            user.Update(ref StatsData, other.StatsData);
            user.Update(ref CitySkinsData, other.CitySkinsData);
            user.Update(ref AllianceData, other.AllianceData);
            user.Update(ref QuestData, other.QuestData);
            user.Update(ref BlackMarketData, other.BlackMarketData);
            user.Update(ref RaidData, other.RaidData);
            user.Update(ref SkillData, other.SkillData);
            user.Update(ref ResourcesConversionData, other.ResourcesConversionData);
            user.Update(ref GlobalMessagesData, other.GlobalMessagesData);
            user.Update(ref GemData, other.GemData);
            user.Update(ref BluelightData, other.BluelightData);
            user.Update(ref LoyalityProgramData, other.LoyalityProgramData);
            user.Update(ref InvitationData, other.InvitationData);
            user.Update(ref InventoryData, other.InventoryData);
            // The callback runs through user.Update for this member only, so the chest notice is
            // tied to the session chest merge.
            user.Update(ref SessionChestData, other.SessionChestData, u => { u.SessionChest.ChestChanged.Enqueue(); });
            user.Update(ref UserGameSettings, other.UserGameSettings);
            user.Update(ref CharacterData, other.CharacterData);
            user.Update(ref EffectData, other.EffectData);
            user.Update(ref DragonData, other.DragonData);
            user.Update(ref TriggerData, other.TriggerData, u => { u.Triggers.RefreshTriggerPacks(); });
            user.Update(ref ExternalSlotsData, other.ExternalSlotsData, u => { u.ExternalBuildings.OnChanged.Enqueue(); });
            user.Update(ref OccupationData, other.OccupationData);
            user.Update(ref WisdomSkillsData, other.WisdomSkillsData, u => { u.Wisdom.OnChanged.Enqueue(); });
            user.Update(ref PromotionOfferData, other.PromotionOfferData);
            user.Update(ref TreasureData, other.TreasureData);
            user.Update(ref ClanData, other.ClanData);

            // These members are assigned directly rather than through user.Update, so no
            // per-member update logic runs for them.
            GiftData = other.GiftData;
            UnityNotificationData = other.UnityNotificationData;
            UserChatSettings = other.UserChatSettings;
            VipData = other.VipData;

            // Enqueued on every full update, whether or not vip data actually changed.
            user.Vip.VipLevelChanged.Enqueue();
            user.Vip.VipActiveStateChanged.Enqueue();

            // These run after all members are replaced so they rebuild from the merged data.
            user.Workers.UpdateOnFullUserRefresh();
            user.Researchers.UpdateOnFullUserRefresh();
            user.InventoryDestroyers.UpdateOnFullUserRefresh();
            user.Buying.UpdateOnFullUserRefresh();

            var loadMilliSeconds = loadTimer.ElapsedMilliseconds;
            // Only logs. The update is never cut short, whatever the duration.
            if (loadMilliSeconds > 100)
                Log.WarnFormat("FULL USER UPDATE (too slow): {0} ms", loadMilliSeconds);
        }

        public int CalcHash()
        {
            // Same hash*397 ^ term fold over every member in a fixed order. Any change to the
            // order or the set of members changes the result and breaks agreement with the
            // server's hash. A null member contributes 0. Some members fold GetHashCode and others
            // CalcHash, and each must keep the method it uses now.
            var hash = Revision.GetHashCode();
            hash = hash * 397 ^ NormalizationTime.GetHashCode();
            hash = hash * 397 ^ (Account != null ? Account.CalcHash() : 0);
            hash = hash * 397 ^ (MapPos != null ? MapPos.GetHashCode() : 0);
            hash = hash * 397 ^ MapStateId.GetHashCode();
            hash = hash * 397 ^ (ChangingToMapPos != null ? ChangingToMapPos.GetHashCode() : 0);
            hash = hash * 397 ^ (MapData != null ? MapData.GetHashCode() : 0);
            hash = hash * 397 ^ (CommonData != null ? CommonData.CalcHash() : 0);
            hash = hash * 397 ^ (MessageData != null ? MessageData.CalcHash() : 0);
            hash = hash * 397 ^ (Sector != null ? Sector.CalcHash() : 0);
            hash = hash * 397 ^ (TroopsData != null ? TroopsData.CalcHash() : 0);
            hash = hash * 397 ^ (TechnologyCenter != null ? TechnologyCenter.CalcHash() : 0);
            hash = hash * 397 ^ (DrawingArchive != null ? DrawingArchive.CalcHash() : 0);
            hash = hash * 397 ^ (WorldData != null ? WorldData.CalcHash() : 0);
            hash = hash * 397 ^ (ConstructionData != null ? ConstructionData.CalcHash() : 0);
            hash = hash * 397 ^ (KnownUsersData != null ? KnownUsersData.CalcHash() : 0);
            hash = hash * 397 ^ (StatsData != null ? StatsData.CalcHash() : 0);
            hash = hash * 397 ^ (CitySkinsData != null ? CitySkinsData.CalcHash() : 0);
            hash = hash * 397 ^ (AllianceData != null ? AllianceData.CalcHash() : 0);
            hash = hash * 397 ^ (QuestData != null ? QuestData.CalcHash() : 0);
            hash = hash * 397 ^ (BlackMarketData != null ? BlackMarketData.CalcHash() : 0);
            hash = hash * 397 ^ (RaidData != null ? RaidData.CalcHash() : 0);
            hash = hash * 397 ^ (SkillData != null ? SkillData.CalcHash() : 0);
            hash = hash * 397 ^ (ResourcesConversionData != null ? ResourcesConversionData.CalcHash() : 0);
            hash = hash * 397 ^ (GlobalMessagesData != null ? GlobalMessagesData.CalcHash() : 0);
            hash = hash * 397 ^ (GiftData != null ? GiftData.GetHashCode() : 0);
            hash = hash * 397 ^ (GemData != null ? GemData.CalcHash() : 0);
            hash = hash * 397 ^ (VipData != null ? VipData.GetHashCode() : 0);
            hash = hash * 397 ^ (BluelightData != null ? BluelightData.CalcHash() : 0);
            hash = hash * 397 ^ (LoyalityProgramData != null ? LoyalityProgramData.CalcHash() : 0);
            hash = hash * 397 ^ (InvitationData != null ? InvitationData.CalcHash() : 0);
            hash = hash * 397 ^ (InventoryData != null ? InventoryData.CalcHash() : 0);
            hash = hash * 397 ^ (CharacterData != null ? CharacterData.CalcHash() : 0);
            hash = hash * 397 ^ (UserGameSettings != null ? UserGameSettings.CalcHash() : 0);
            hash = hash * 397 ^ (UserChatSettings != null ? UserChatSettings.GetHashCode() : 0);
            hash = hash * 397 ^ (EffectData != null ? EffectData.GetHashCode() : 0);
            hash = hash * 397 ^ (DragonData != null ? DragonData.CalcHash() : 0);
            hash = hash * 397 ^ (TriggerData != null ? TriggerData.CalcHash() : 0);
            hash = hash * 397 ^ (ExternalSlotsData != null ? ExternalSlotsData.CalcHash() : 0);
            hash = hash * 397 ^ (OccupationData != null ? OccupationData.CalcHash() : 0);
            hash = hash * 397 ^ (WisdomSkillsData != null ? WisdomSkillsData.CalcHash() : 0);
            hash = hash * 397 ^ (PromotionOfferData != null ? PromotionOfferData.CalcHash() : 0);
            hash = hash * 397 ^ (TreasureData != null ? TreasureData.CalcHash() : 0);
            hash = hash * 397 ^ (ClanData != null ? ClanData.CalcHash() : 0);
            return hash;
        }
    }
}
