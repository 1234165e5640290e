using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.PromotionOffers;
using Assets.Core.Model.Network.HttpServer.Failover;
using Json;
using JetBrains.Annotations;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Model.Common.Settings
{
    #region Helpers

    /// <summary>
    /// Built once from the sign-in result. Flags are whole entries in SignInParameters, and valued
    /// settings are "key:value" entries. A missing flag reads as false, and a missing value takes
    /// the default passed to GetValue.
    /// </summary>
    [UsedImplicitly]
    public class FeatureSettings
    {
        public readonly LocalStorageSettings LocalStorage;
        public readonly string[] DisabledLanguages;
        public readonly UnitSettings Unit;
        public readonly BlackMarketSettings BlackMarket;
        public readonly AllianceSettings Alliance;
        public readonly RateSettings Rate;
        public readonly ShopSettings Shop;
        public readonly SectorTeleportationSettings SectorTeleportation;
        public readonly InventorySettings Inventory;

        public readonly double UnitSpeedCoefficient;
        public readonly int? SendTroopsAndGoTomapLevelLimit;
        public readonly int? AutoPlayBattleReportLevel;

        public readonly bool ConsumptionBoostsEnabled;
        public readonly bool SkillsEnabled;
        public readonly bool IsCheatGrabFixed;
        public readonly bool ViralityEnabled;
        public readonly ShareSettings Share;
        public readonly bool StoryRaidsEnabled;
        public readonly TechnologySettings Technology;
        public readonly bool MovementBoostsEnabled;
        public readonly bool AllianceMissionEnabled;
        public readonly AggressivesPackSettings AggressivePacks;
        public readonly ProductsVisibleSettings ProductsVisible;
        public readonly bool NotificationTrackingDisabled;
        public readonly bool LoyaltyProgramEnabled;
        public readonly bool GiftsLocalNotificationEnabled;
        public readonly bool ChatRoomsEnabled;
        public readonly bool AllianceChatModerationEnabled;
        public readonly MessagesSettings Messages;
        public readonly VideoSettings Video;
        public readonly bool IncognitoModeEnabled;
        public readonly bool AllowTroopsStarvation;
        public readonly GlobalMessageShowModeSettings GlobalMessageShowMode;
        public readonly int GlobalEventsRangeLevel;
        public readonly DynamicMinesSettings DynamicMines;
        public readonly bool ShowTournamentMaxMultiplier;
        public readonly bool HideAggressivePacks;
        public readonly bool CanUseKayako;
        public readonly DragonSettings Dragon;

        public readonly bool InstantBuyingEnabled;
        public readonly bool InstantTechBuyingEnabled;
        public readonly bool InstantTroopsBuyingEnabled;
        public readonly bool InventoryChestsDisabled;
        public readonly bool ResetDailyEnabled;
        public readonly bool UnitAutoHideEnabled;
        public readonly bool NewResourceBoostsEnabled;
        public readonly bool CancelUnitEnabled;
        public readonly bool ViberLoginEnabled;
        public readonly bool IsGemSlotsFixEnabled;
        public readonly bool AdditionalRaidLocationsEnabled;
        public readonly bool FbSharingEnabled;

        public readonly int AllGemsCraftPairCount;
        public readonly bool ResourceMinesEnabled;
        public readonly GiftSettings Gift;
        public readonly bool ProductionTechnologiesEnabled;
        public readonly bool AllianceCitiesEnabled;
        public readonly SectorTeleportationV2Settings SectorTeleportationV2;
        public readonly AllianceCityFlagSettings AllianceCityFlag;
        public readonly bool ShowBuildingLevelDetails;
        public readonly bool TriggersEnabled;

        public readonly bool UseTechnologyToDrawingMap;
        public readonly bool RichNotificationCacheEnabled;
        public readonly HospitalSettings Hospital;
        public readonly bool ResourcePreloadEnabled;
        public readonly bool CitySearchEnabled;
        public readonly ResourcesSettings Resources;
        public readonly bool FullProtectionEnabled;
        public readonly bool IntelligenceProtectionEnabled;
        public readonly bool MultiserverDeeplinkDisabled;
        public readonly bool AllianceAdminMessagesEnabled;
        public readonly bool DailyQuestsOpenedByQuest;
        public readonly int DailyQuestsRequiredLevel;
        public readonly SessionChestSettings SessionChest;
        public readonly VipSettings Vip;
        public readonly TowersSettings Towers;
        public readonly TrackedMapSettings TrackedMap;
        public readonly bool HideTroopsToBunker;
        public readonly double AskJoinAcademyCooldownHours;
        public readonly double AskJoinAcademyWaitFromSessionStartSeconds;
        public readonly int AskJoinAcademyUserLevel;
        public readonly int? GiveWorkerOnLevel;
        public readonly bool ShowAllMines;
        public readonly AllianceHelpSettings AllianceHelp;
        public readonly bool MapV2Enabled;
        public readonly int MapFireTimeMinutes;
        public readonly int MapFireAllianceTimeHours;
        public readonly ExternalSlotsSettings ExternalSlots;
        public readonly OccupationSettings Occupation;
        public readonly WisdomSkillsSettings WisdomSkills;
        public readonly PromotionOfferSettings PromotionOffers;
        public readonly string CrossPromoUrl;

        /// <summary>
        /// Fields are readonly, so a new server value needs a new FeatureSettings built from a
        /// fresh sign-in result.
        /// </summary>
        public FeatureSettings(SignInResultDto dto)
        {
            LocalStorage = new LocalStorageSettings(dto);
            BlackMarket = new BlackMarketSettings(dto);
            Rate = new RateSettings(dto);
            Alliance = new AllianceSettings(dto);
            Shop = new ShopSettings(dto);
            Inventory = new InventorySettings(dto);
            Technology = new TechnologySettings(dto);
            AggressivePacks = new AggressivesPackSettings(dto);
            Messages = new MessagesSettings(dto);
            Video = new VideoSettings(dto);
            DynamicMines = new DynamicMinesSettings(dto);
            Gift = new GiftSettings(dto);
            Hospital = new HospitalSettings(dto);
            Resources = new ResourcesSettings(dto);
            SessionChest = new SessionChestSettings(dto);
            Vip = new VipSettings(dto);
            Towers = new TowersSettings(dto);
            TrackedMap = new TrackedMapSettings(dto);
            AllianceHelp = new AllianceHelpSettings(dto);
            WisdomSkills = new WisdomSkillsSettings(dto);

            Unit = UnitSettings.Create(dto);
            Share = ShareSettings.Create(dto);
            SectorTeleportation = SectorTeleportationSettings.Create(dto);
            ProductsVisible = ProductsVisibleSettings.Create(dto);
            GlobalMessageShowMode = GlobalMessageShowModeSettings.Create(dto);
            Dragon = DragonSettings.Create(dto);
            SectorTeleportationV2 = SectorTeleportationV2Settings.Create(dto);
            AllianceCityFlag = AllianceCityFlagSettings.Create(dto);
            ExternalSlots = ExternalSlotsSettings.Create(dto);
            Occupation = OccupationSettings.Create(dto);
            PromotionOffers = PromotionOfferSettings.Create(dto);

            DisabledLanguages = GetDisabledLanguages(dto);
            // The last argument is the fallback. It is used when the key is absent or the text
            // fails to parse, and a parse failure also logs an error. Example:
            // "unit_speed_coefficient:1.5" gives 1.5, and no entry gives 1.0.
            UnitSpeedCoefficient = GetValue(dto, "unit_speed_coefficient", (string input, out double output) => Double.TryParse(input, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out output), 1.0);
            GlobalEventsRangeLevel = GetValue(dto, "global_events_range_level", (string input, out int output) => Int32.TryParse(input, out output), 5);
            // Null when absent or unparsable, so "no limit sent" stays distinct from a limit of 0.
            SendTroopsAndGoTomapLevelLimit = GetNullableValue(dto, "open_map_after_send_troops_level_limit", (string input, out int output) => Int32.TryParse(input, out output));
            AutoPlayBattleReportLevel = GetNullableValue(dto, "autoplay_battle_report_level", (string input, out int output) => Int32.TryParse(input, out output));
            AllGemsCraftPairCount = GetValue(dto, "all_gems_craft_pair_count", (string input, out int output) => Int32.TryParse(input, out output), 5);
            DailyQuestsRequiredLevel = GetValue(dto, "daily_quests_required_level", (string input, out int output) => Int32.TryParse(input, out output), 0);
            DailyQuestsOpenedByQuest = GetValue(dto, "daily_quests_opened_by_quest", (string input, out bool output) => Boolean.TryParse(input, out output), true);

            // Flags use List.Contains, which is an exact whole-entry match, not a prefix. An entry
            // like "skill_tree_enabled:true" would leave the flag false.
            SkillsEnabled = dto.SignInParameters.Contains("skill_tree_enabled");
            ConsumptionBoostsEnabled = dto.SignInParameters.Contains("consumption_boosts_enabled");
            IsCheatGrabFixed = dto.SignInParameters.Contains("cheatgrab_fixed");
            ViralityEnabled = dto.SignInParameters.Contains("has_virality");
            StoryRaidsEnabled = dto.SignInParameters.Contains("story_raid_locations_enabled");
            MovementBoostsEnabled = dto.SignInParameters.Contains("movement_boosts_enabled");
            AllianceMissionEnabled = dto.SignInParameters.Contains("alliance_missions_enabled");
            NotificationTrackingDisabled = dto.SignInParameters.Contains("notification_tracking_disabled");
            LoyaltyProgramEnabled = dto.SignInParameters.Contains("loyalty_program_enabled");
            GiftsLocalNotificationEnabled = dto.SignInParameters.Contains("gifts_local_notification_enabled");
            ChatRoomsEnabled = dto.SignInParameters.Contains("chat_rooms_enabled");
            AllianceChatModerationEnabled = dto.SignInParameters.Contains("alliance_chat_moderation_enabled");
            IncognitoModeEnabled = dto.SignInParameters.Contains("incognito_mode_enabled");
            AllowTroopsStarvation = dto.SignInParameters.Contains("allow_troops_starvation");
            ShowTournamentMaxMultiplier = dto.SignInParameters.Contains("show_tournament_max_multiplier");
            HideAggressivePacks = dto.SignInParameters.Contains("hide_aggressive_packs");
            // Inverted key: presence turns the feature off. Omitting it leaves CanUseKayako true,
            // and the same holds for the Viber, FB sharing and resource mine flags below.
            CanUseKayako = !dto.SignInParameters.Contains("disable_kayako");
            InstantBuyingEnabled = dto.SignInParameters.Contains("instant_buying_enabled");
            InstantTechBuyingEnabled = dto.SignInParameters.Contains("instant_research_enabled");
            InstantTroopsBuyingEnabled = dto.SignInParameters.Contains("instant_troops_enabled");
            // Also inverted, but the other way round: chests count as disabled unless
            // "inventory_chests_enabled" is present.
            InventoryChestsDisabled = !dto.SignInParameters.Contains("inventory_chests_enabled");
            ResetDailyEnabled = dto.SignInParameters.Contains("reset_daily_enabled");
            UnitAutoHideEnabled = dto.SignInParameters.Contains("unit_autohide_enabled");
            CancelUnitEnabled = dto.SignInParameters.Contains("cancel_unit_enabled");
            NewResourceBoostsEnabled = dto.SignInParameters.Contains("new_resource_boosts_enabled");
            ViberLoginEnabled = !dto.SignInParameters.Contains("viber_login_disabled");
            IsGemSlotsFixEnabled = dto.SignInParameters.Contains("gem_slots_fix_enabled");
            AdditionalRaidLocationsEnabled = dto.SignInParameters.Contains("bmi_additional_raidLocation_enabled");
            FbSharingEnabled = !dto.SignInParameters.Contains("disable_fb_sharing");
            ResourceMinesEnabled = !dto.SignInParameters.Contains("resource_mines_disabled");
            ProductionTechnologiesEnabled = dto.SignInParameters.Contains("production_technologies_enabled");
            AllianceCitiesEnabled = dto.SignInParameters.Contains("alliance_city_enabled");
            ShowBuildingLevelDetails = dto.SignInParameters.Contains("show_building_level_details");
            TriggersEnabled = dto.SignInParameters.Contains("trigger_events_enabled");
            UseTechnologyToDrawingMap = dto.SignInParameters.Contains("use_technology_to_drawing_map");
            RichNotificationCacheEnabled = dto.SignInParameters.Contains("rich_notification_cache_enabled");
            ResourcePreloadEnabled = dto.SignInParameters.Contains("resource_preload_enabled");
            CitySearchEnabled = dto.SignInParameters.Contains("city_search_enabled");
            FullProtectionEnabled = dto.SignInParameters.Contains("bmi_effect_full_protection_enabled");
            IntelligenceProtectionEnabled = dto.SignInParameters.Contains("bmi_effect_intelligence_protection_enabled");
            MultiserverDeeplinkDisabled = dto.SignInParameters.Contains("multiserver_deeplink_disabled");
            AllianceAdminMessagesEnabled = dto.SignInParameters.Contains("alliance_admin_messages_enabled");
            HideTroopsToBunker = dto.SignInParameters.Contains("hide_troops_to_bunker");
            // Key matching is case-sensitive, so the mixed-case "cooldownHours" spelling must
            // match the server's exactly.
            AskJoinAcademyCooldownHours = GetValue(dto, "ask_join_academy_cooldownHours", (string input, out double output) => Double.TryParse(input, out output), 36.0);
            AskJoinAcademyWaitFromSessionStartSeconds = GetValue(dto, "ask_join_academy_delay_seconds", (string input, out double output) => Double.TryParse(input, out output), 35.0);
            AskJoinAcademyUserLevel = GetValue(dto, "ask_join_academy_user_level", (string input, out int output) => Int32.TryParse(input, out output), 25);
            GiveWorkerOnLevel = GetNullableValue(dto, "user_bonus_give_worker_on_level", (string input, out int output) => Int32.TryParse(input, out output));
            ShowAllMines = dto.SignInParameters.Contains("show_all_mines");
            MapV2Enabled = dto.SignInParameters.Contains("map_v2_enabled");
            MapFireTimeMinutes = GetValue(dto, "map_fire_time_min", (string input, out int output) => Int32.TryParse(input, out output), 10);
            MapFireAllianceTimeHours = GetValue(dto, "map_fire_alliance_time_hours", (string input, out int output) => Int32.TryParse(input, out output), 24);
            CrossPromoUrl = GetValue(dto, "cross_promo_url:");
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string[] GetDisabledLanguages(SignInResultDto dto)
        {
            // Found by substring, not prefix. Only the text between the first and second colon is
            // split on ';'. Example: "disabled_languages:en;fr" gives ["en", "fr"], and no entry
            // gives an empty array.
            string languagesSetting = dto.SignInParameters.Find(p => p != null && p.Contains("disabled_languages"));

            return languagesSetting == null
                ? new string[0]
                : languagesSetting.Split(':')[1]
                                  .Split(';');
        }
        
        /// <summary>
        /// For optional numbers: returns null both when the key is missing and when parsing fails.
        /// Only a parse failure is logged.
        /// </summary>
        public static T? GetNullableValue<T>(SignInResultDto dto, string keyStart, TryParse<T> parser) where T : struct
        {
            string value = GetValue(dto, keyStart);
            if (value == null)
            {
                return null;
            }

            T result;
            if (!parser(value, out result))
            {
                Log.ErrorFormat("Error on setting {0} parsing", keyStart);
                return null;
            }

            return result;
        }

        /// <summary>
        /// def covers both a missing key and unparsable text, so callers cannot tell the two apart.
        /// Omitting def yields default(T), for example 0 or false.
        /// </summary>
        public static T GetValue<T>(SignInResultDto dto, string keyStart, TryParse<T> parser, T def = default(T))
        {
            string value = GetValue(dto, keyStart);
            if (value == null)
            {
                return def;
            }

            T result;
            if (!parser(value, out result))
            {
                Log.ErrorFormat("Error on setting {0} parsing", keyStart);
                return def;
            }

            return result;
        }

        /// <summary>
        /// Returns null on a missing key or on any deserialization exception. The exception is
        /// logged and never rethrown.
        /// </summary>
        public static T GetValueJson<T>(SignInResultDto dto, string keyStart)
            where T : class
        {
            string value = GetValue(dto, keyStart);
            if (value == null)
            {
                return null;
            }

            T result;
            try
            {
                result = value.FromJsonStr<T>(false);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Error on setting {0} deserialization", keyStart), e);
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Matching is by prefix, and the first hit in list order is taken. Returns null for a null
        /// or empty list, no match, or a matching entry without a colon.
        /// </summary>
        public static string GetValue(SignInResultDto dto, string keyStart)
        {
            List<string> parameters = dto.SignInParameters;
            if (parameters.IsNullOrEmpty())
            {
                return null;
            }

            string targert = dto.SignInParameters.Find(p => p != null && p.StartsWith(keyStart));
            if (targert == null)
            {
                return null;
            }

            int valueStart = targert.IndexOf(':');
            if (valueStart < 0)
            {
                return null;
            }

            // Everything after the first colon is kept, so JSON values with their own colons
            // survive. Example: "gift_platforms:[1,2]" gives "[1,2]".
            int valueLn = targert.Length - valueStart - 1;
            return targert.Substring(valueStart + 1, valueLn);
        }

        #region Nested type: TryParse

        /// <summary>
        /// Same shape as int.TryParse and its siblings, so those can be wrapped in a lambda.
        /// </summary>
        public delegate bool TryParse<T>(string input, out T output);

        #endregion
    }        
    #endregion
}
