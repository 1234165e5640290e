/*
 * Fills a bindable view model for one trophy or reward tile from a parameters object, and handles
 * taps on that tile. Set stores the parameters and fills the fields shared by every type. It then
 * switches on the trophy type to one setup method, which fills only the properties that type uses.
 * Last it works out quantity visibility and the background. Most setup methods are virtual, so
 * subclasses can change one trophy type without touching the dispatch. OnClick reads back the
 * TrophyType, gem and chest state stored during Set, and opens the gem callback, the unit info
 * form or the chest-opening dialogs.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Popups;
using Types = Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies.Types;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;

namespace  Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
    /// <summary>
    /// Bound to a trophy tile through ISettableContext2. Set must run before any setup method or
    /// OnClick, because they all read Params or state copied from it.
    /// </summary>
    public class TrophyItemRegularContext : SimpleContext, ISettableContext2<Mobile.ViewModel.Base.Forms.Questinfo.Trophies.Parameters>
    {
        /// <summary>
        /// Visibility flags read by the view. Only TitleVisibility, TopIndexVisibility,
        /// ShowQuantityForTournament and the Show flags set in Set change after construction; the
        /// rest keep these initial values unless a subclass changes them.
        /// </summary>
        public readonly BoolProperty TopIndexVisibility = new BoolProperty(false);
        public readonly BoolProperty TitleVisibility = new BoolProperty(false);
        public readonly BoolProperty ShowDescription = new BoolProperty();
        public readonly BoolProperty ShowQuantity = new BoolProperty(true);
        public readonly BoolProperty ShowTopIndex = new BoolProperty(true);
        public readonly BoolProperty ShowQuantityForTournament = new BoolProperty(false);
        public readonly BoolProperty ShowValue = new BoolProperty(true);
        public readonly BoolProperty ShowDuration = new BoolProperty(false);

        /// <summary>
        /// Count holds the item count cut to int in Set, but SetDragonResources overwrites it with
        /// the whole part of DoubleValue.
        /// </summary>
        public readonly IntProperty Index = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty TrophyType = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly IntProperty BackgroundTypeId = new IntProperty();

        /// <summary>
        /// Display strings for the tile. Which ones are filled depends on the trophy type, and Set
        /// never clears them, so a reused context keeps values from an earlier trophy in any field
        /// the new type does not write.
        /// </summary>
        public readonly StringProperty Value = new StringProperty();
        public readonly StringProperty ItemsQuantity = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Info = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();

        /// <summary>
        /// Written only for alliance flag items, from Params.IsPositiveValue.
        /// </summary>
        public readonly BoolProperty IsPositiveValue = new BoolProperty();

        public readonly IntProperty TroopKindId = new IntProperty();
        
        /// <summary>
        /// Type-specific icon and state selectors, written only by the setup method of the matching
        /// trophy type.
        /// </summary>
        public readonly IntProperty GemActivationStateId = new IntProperty();
        public readonly IntProperty UpgradePackTypeId = new IntProperty();       
        public readonly IntProperty SectorTeleportTypeId = new IntProperty();
        public readonly BoolProperty GemChestBonus = new BoolProperty();
        public readonly IntProperty TroopsType = new IntProperty();
        public readonly IntProperty RatingType = new IntProperty();
        public readonly IntProperty TimeBoostType = new IntProperty();
        public readonly IntProperty ResourceBoostType = new IntProperty();
        public readonly IntProperty TroopBoostType = new IntProperty();
        public readonly StringProperty GemsLevel = new StringProperty();
        public readonly IntProperty ResourceType = new IntProperty();
        public readonly IntProperty KeyRace = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly IntProperty ChestRarity = new IntProperty();
        public readonly IntProperty ChestTier = new IntProperty();
        public readonly IntProperty InventoryItem = new IntProperty();
        public readonly IntProperty VipIndex = new IntProperty();
        public readonly IntProperty PointsQuantity = new IntProperty();
        public readonly IntProperty TotalPointsQuantity = new IntProperty();
        public readonly StringProperty GlobalMissionIconUrl = new StringProperty();
        public readonly IntProperty TournamentTypeId = new IntProperty();

        /// <summary>
        /// Child context for the gem branch. OnClick reads its Id, TypeId and Level to report which
        /// gem was tapped.
        /// </summary>
        public GemContext GemControl = new GemContext();
        /// <summary>
        /// Copied from Params.OnGemSelected in the Gem branch and invoked by OnClick with gem id,
        /// type id and level.
        /// </summary>
        public Action<long, int, int> OnGemSelectedAction;
        /// <summary>
        /// Chest id and count captured in the GemChest branch so that OnClick can open the chest
        /// after the parameters change.
        /// </summary>
        protected int ChestId;
        protected int ChestCount;
        /// <summary>
        /// When true, tapping a gem chest does nothing.
        /// </summary>
        protected bool GemChestCantBeOpen;
        /// <summary>
        /// Per-flag-category net counts built by SetAlliancePointsItem and exposed through
        /// FlagsByCategory.
        /// </summary>
        private readonly Dictionary<int, int> _flagsByCategory = new Dictionary<int, int>();


        #region Properties

        /// <summary>
        /// Ordering weight copied from Params.Weight by most setup methods. Types that do not copy
        /// it keep the previous value.
        /// </summary>
        public long Weight { get; protected set; }

        /// <summary>
        /// Last parameters accepted by Set. A null argument to Set leaves it unchanged.
        /// </summary>
        public Mobile.ViewModel.Base.Forms.Questinfo.Trophies.Parameters Params { get; private set; }

        /// <summary>
        /// Reinterprets Params.TypeId as a black market item id, so it only means something for
        /// trophy types whose TypeId holds such an id.
        /// </summary>
        public Assets.Core.Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItemId BlackMarketItemId { get { return (Assets.Core.Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItemId) Params.TypeId; } }
        #endregion


        #region Control setup

        /// <summary>
        /// Alliance resources use the resource type as the icon index. Only cash and tech points
        /// have a localized name; any other type gets an empty Info and Description.
        /// </summary>
        private void SetAllianceResources()
        {
            Value.Set(GetFormatedValue(Params.Count));
            IconIndex.Set((int) Params.AllianceResourceType);
            // Nested conditional: cash, then tech points, else empty string.
            var name =
                Params.AllianceResourceType == AllianceResourceType.Cash
                    ? Localizer.Instance.Localize("controls-trophyItem-AllianceResource-cash")
                    : Params.AllianceResourceType == AllianceResourceType.TechPoints
                        ? Localizer.Instance.Localize("controls-trophyItem-AllianceResource-techPoints")
                        : string.Empty;
            Info.Set(name);
            Description.Set(name);
        }

        /// <summary>
        /// Handles time, resource, troop, consumption and tower boosts. Each case sets its own type
        /// selector, title and texts, and decides whether the top index badge shows.
        /// </summary>
        protected virtual void SetBoostItem()
        {
            ItemsQuantity.Set(GetFormatedValue(Params.Count));
            Value.Set(Params.StringValue);
            // The tournament quantity badge appears only for stacks of more than one, e.g. Count 3
            // shows it and Count 1 does not.
            ShowQuantityForTournament.Set(Params.Count > 1);
            bool showTopIndex;

            // Every case below assigns showTopIndex, and the default covers any other type, so the
            // variable is always set before it is used.
            switch (Params.Trophy)
            {
                case Types.TimeBoost:
                    TimeBoostType.Set(Params.TimeBoostIndex);
                    Title.Set(Params.Count);
                    Info.SetLocalizedValue("controls-trophyItem-timeBoosterInfo", Params.StringValue);
                    Description.SetLocalizedValue("controls-trophyItem-timeBoosterInfo", Params.StringValue);
                    showTopIndex = true;
                    break;

                case Types.ResourceBoost:
                    ResourceBoostType.Set(Params.ResourceBoostIndex);
                    Title.Set(TrophyHelper.SetName(Params.Trophy, Params.BoostId, Params.Count));
                    Info.SetLocalizedValue("controls-trophyItem-resourceBoosterInfo", Params.StringValue);
                    Description.SetLocalizedValue("controls-trophyItem-resourceBoosterInfo", Params.StringValue);
                    Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration), DateFormatModes.Short, false, false, false, false));
                    showTopIndex = true;
                    break;

                case Types.TroopsBoost:
                    Info.SetLocalizedValue("controls-trophyItem-troopBoosterInfo", Params.StringValue);
                    Title.Set(Params.Count);
                    TroopBoostType.Set(Params.TimeBoostIndex);
                    showTopIndex = true;
                    break;

                // Info joins the localized consumption label and the boost title built from
                // DoubleValue with a space. DoubleValue is also read as seconds for Duration
                // further down.
                case Types.ConsumptionReduce:
                    Info.Set(string.Format("{0} {1}", Localizer.Instance.Localize("forms-blackMarket-items-comsumptionBoost"), BlackMarketItemHelper.GetBoostTitle(Params.DoubleValue)));
                    Description.SetLocalizedValue("controls-trophyItem-consumptionReduce",
                        Params.StringValue,BlackMarketItemHelper.GetBoostTitle(Params.DoubleValue));  
                
                    Title.Set(Params.Count);
                    ResourceBoostType.Set(Params.ResourceBoostIndex);
                    // Duration here is built from DoubleValue, not Params.Duration, unlike the
                    // resource boost case.
                    Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.DoubleValue), DateFormatModes.Short, false, false, false, false));
                    showTopIndex = false;
                    break;

                case Types.TowerBoostItem:
                    Title.Set(Params.Count);
                    IconIndex.Set(Params.Index);
                    Info.SetLocalizedValue("controls-trophyItem-emitterBoost", Params.StringValue);
                    Description.SetLocalizedValue("trophyItems-description-towerBoostItem");
                    showTopIndex = true;
                    break;

                default:
                    showTopIndex = false;
                    break;
            }

            // The title is hidden only for rating and resource boost trophies; every other type
            // routed here shows it.
            TitleVisibility.Set(Params.Trophy != Types.Rating && Params.Trophy != Types.ResourceBoost);
            TopIndexVisibility.Set(showTopIndex);
            Weight = Params.Weight;
        }

        /// <summary>
        /// Shows the count as Value and the supplied text as Info, with the title visible.
        /// </summary>
        private void SetCancelUnitItem()
        {
            Value.Set(Params.Count);
            TitleVisibility.Set(true);
            Info.Set(Params.StringValue);
        }

        /// <summary>
        /// Value shows DoubleValue through GetFormatedValue while the stack count goes to
        /// ItemsQuantity. Set also clears showQuantity for this type.
        /// </summary>
        public virtual void SetDiscardSkillItem()
        {
            ItemsQuantity.Set(GetFormatedValue(Params.Count));
            Value.Set(GetFormatedValue(Params.DoubleValue));
            var name = Localizer.Instance.Localize("forms-blackMarketItems_spreaderSkillsHeader");
            Info.Set(name);
            Description.Set(name);
            TitleVisibility.Set(true);
        }

        /// <summary>
        /// Dragon resources carry their amount in DoubleValue. It is floored for Value and for the
        /// info text, and cut to int for Count.
        /// </summary>
        private void SetDragonResources()
        {
            // Flooring keeps fractions out of the display, e.g. 12.9 becomes 12.
            var value = (long) Math.Floor(Params.DoubleValue);
            Value.Set(GetFormatedValue(value));
            ResourceType.Set((int) Params.DragonResource);
            Title.Set(Params.DoubleValue);
            // Overwrites the Count that Set wrote from Params.Count, so for this type Count
            // reflects the resource amount instead.
            Count.Set((int) Params.DoubleValue);
            var description = GetDragonResourcesDescription(Params.DragonResource);
            Description.Set(description);
            SetResourcesInfo(description, Math.Floor(Params.DoubleValue), Params.Count);
            Weight = Params.Weight;
        }

        /// <summary>
        /// Exposes the same dictionary instance that SetAlliancePointsItem clears and refills, so
        /// callers see the latest computation.
        /// </summary>
        public Dictionary<int, int> FlagsByCategory { get { return _flagsByCategory; } }

        /// <summary>
        /// The flag category used as the icon is derived from the points in DoubleValue. The
        /// description text depends on whether the flag was returned (positive) or lost.
        /// </summary>
        private void SetAllianceFlagItem(UserReadGuard user)
        {
            // Without an alliance an empty short name is passed to the format string.
            Value.SetLocalizedValue("trophyItems-description-allianceShortNameFormat", user.Alliance.HasAlliance ?  user.Alliance.ShortName : string.Empty);
            IsPositiveValue.Set(Params.IsPositiveValue);
            IconIndex.Set(user.Alliance.Tactics.GetFlagCategoryByPoints((int) Params.DoubleValue));
            Description.SetLocalizedValue(Params.IsPositiveValue ? "trophyItems-description-myFlag-returned" : "trophyItems-description-myFlag-losted");
        }

        /// <summary>
        /// Turns a list of city flags into a signed point total: count the flags per category, then
        /// weight each category. For example, two flags of category 1 with weight 5 and one of
        /// category 2 with weight 8, all positive, give 2×5 + 1×8 = 18; with IsPositiveValue false
        /// the result is -18.
        /// </summary>
        private void SetAlliancePointsItem(UserReadGuard user)
        {
            // With no flag list, or no configured flag weights, the method returns before touching
            // FlagsByCategory, Value or Description.
            if (Params.Flags == null)
                return;

            // These settings weights serve only as the guard below; the totals use the
            // per-category weights from the alliance tactics.
            var flagWeights = AppModel.Settings.Features.AllianceCityFlag.AllianceFlagsWeights;

            if (flagWeights == null || flagWeights.Length == 0)
                return;

            // Cleared only after both guards pass, so results from an earlier call disappear only
            // when a new total is computed.
            FlagsByCategory.Clear();

            foreach (AllianceCityFlag allianceCityFlag in Params.Flags)
            {
                // Null entries in the flag list are skipped.
                if (allianceCityFlag == null) continue;

                // Points are cut to int before the category lookup.
                var flagCategory = user.Alliance.Tactics.GetFlagCategoryByPoints((int) allianceCityFlag.Points);

                int value;
                FlagsByCategory.TryGetValue(flagCategory, out value);
                // TryGetValue leaves value at 0 for a new category, so the first flag in a
                // category starts at +1 or -1.
                FlagsByCategory[flagCategory] = value + (Params.IsPositiveValue ? 1 : -1);
            }

            var count = 0;

            // If this returns null the loop is skipped and Value is set to 0 while FlagsByCategory
            // still holds the counts.
            var uniqueWeights = user.Alliance.Tactics.GetUniqueAllianceFlagWeights();

            if (uniqueWeights != null)
            {
                foreach (KeyValuePair<int, int> categoryCountPair in FlagsByCategory)
                {
                    // Each category's signed count is multiplied by the weight looked up with the
                    // category key.
                    count += uniqueWeights[categoryCountPair.Key] * categoryCountPair.Value;
                }
            }

            Value.Set(count);
            Description.SetLocalizedValue("controls-trophyItem-alliancePointsItem");
        }


        /// <summary>
        /// Covers gems, gem chests, slot keys and gem removal items. The GemChest and Gem cases
        /// also copy the state that OnClick needs later.
        /// </summary>
        protected virtual void SetGemItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            // The title shows for any positive count, while the tournament badge needs more than
            // one.
            TitleVisibility.Set(Params.Count > 0);
            ShowQuantityForTournament.Set(Params.Count > 1);

            switch (Params.Trophy)
            {
                case Types.GemChest:
                    // These three fields are what OnClick uses to open the chest, so a chest tile
                    // must pass through here before it is tapped.
                    GemChestCantBeOpen = Params.GemChestCantBeOpen;
                    ChestId = Params.TypeId;
                    ChestCount = (int) Params.Count;
                    IconIndex.Set(GemsHelper.GetChestIconIndex(ChestId));
                    Title.Set(ChestCount);
                    GemChestBonus.Set(GemsHelper.IsGemChestBonus(ChestId));
                    Info.SetLocalizedValue("popups-gems-openedChestPopup-title");
                    break;

                case Types.Gem:
                    // Configures the child gem control first, because GemsLevel is formatted from
                    // its Level property on the next line.
                    GemControl.Set(new GemContext.Params
                    {
                        Id = Params.GemId,
                        TypeId = Params.TypeId,
                        Level = Params.GemLevel,
                        Enabled = Params.GemActivationAllowed
                    });
                    GemsLevel.SetLocalizedValue("froms-gems-gemItem-level", GemControl.Level.Value);
                    // Activation state selector: 0 when activation is allowed, 1 otherwise.
                    GemActivationStateId.Set(Params.GemActivationAllowed ? 0 : 1);
                    OnGemSelectedAction = Params.OnGemSelected;
                    break;

                case Types.GemSlotKey:
                    Info.SetLocalizedValue("controls-trophyItem-gemSlotKey");
                    break;

                case Types.GemRemoval:
                    IconIndex.Set(GemsHelper.GetRemovalIconIndex(Params.TypeId));
                    ItemsQuantity.SetLocalizedValue("froms-gems-gemItem-level", Params.GemLevel);
                    Title.Set(Params.Count);
                    Info.Set(GemsHelper.GetRemovalTitle(Params.TypeId));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sends the chest activation command. On success it opens the gem chest popup, and only
        /// for a single chest does it pass the gems the response returned.
        /// </summary>
        protected static void OpenChest(int chestId, int chestCount = 1)
        {
            // The command opens every chest of the type when more than one is requested, e.g.
            // chestCount 4 gives openAll true and chestCount 1 gives false.
            var openAll = chestCount > 1;

            new ActivateBlackMarketItemCmd(chestId, openAll)
                .IfOk(cmd =>
                {
                    // The callback receives the base command type, so it is cast back to reach the
                    // activation response. A failed cast opens no popup.
                    var activateBlackMarketItemCmd = cmd as ActivateBlackMarketItemCmd;

                    if (activateBlackMarketItemCmd == null)
                        return;

                    // With openAll the popup gets no gem list, only the chest count.
                    AppViewModel.Popups.Open(PopupType.OpenGemChestPopup, new OpenGemChestPopupContext.State
                    {
                        Gems = openAll ? null : activateBlackMarketItemCmd.Response.Value.ChestActivationResult.Gems,
                        ButtonGoToBlackMarket = false,
                        ChestsCount = chestCount
                    });
                })
                .Execute();
        }

        /// <summary>
        /// Global mission, PvP and tournament point rewards. A quest state is chosen by type, the
        /// displayed name is resolved, and the quest's bonus icon URL is taken from the user's
        /// quests.
        /// </summary>
        protected virtual void SetGlobalEventTrophy(UserReadGuard user)
        {
            string name = string.Empty;
            // Starts as a fresh object, so PvP points, which do not pick a state, pass the null
            // check below and use this default state's QuestId.
            QuestState questState = new QuestState();
            var isTournament = Params.TournamentType != null;

            switch (Params.Trophy)
            {
                case Types.PvpPoints:
                    name = Localizer.Instance.Localize("forms-battleResult-trophy-pvpPoints");
                    break;
                
                case Types.GlobalQuestBonus:
                    questState = user.GlobalEvents.GlobalMission;
                    break;
                
                case Types.TournamentPoints:
                    // Tournament points without a tournament type return here with no properties
                    // written.
                    if(!isTournament) return;
                    questState = user.GlobalEvents.GetFirstTournament(Params.TournamentType.Value, false);
                    TournamentTypeId.Set((int) Params.TournamentType.Value);
                    break;
            }

            // A missing global mission or tournament state also leaves the tile untouched.
            if (questState == null) return;

            // Only PvP points supply a name above; the other types take their name from the quest
            // state.
            if (string.IsNullOrEmpty(name))
            {
                name = GlobalEventsHelper.GetBonusName(user, questState);
            }
                
            Description.Set(name);
            Value.Set(GetFormatedValue(Params.Count));
            TitleVisibility.Set(true);
            Weight = Params.Weight;

            // Name, value and weight are already set at this point, so a missing quest only skips
            // the icon URL and tournament icon.
            var quest = user.Quests[questState.QuestId];
            
            if(quest == null) return;
            GlobalMissionIconUrl.Set(quest.GlobalMissionBonusIconUrl);

            // The tournament color icon applies only when a tournament type is present.
            if(!isTournament) return;
            IconIndex.Set(TournamentHelper.GetTournamentIconColorIndex(Params.TournamentType.Value));
        }

        /// <summary>
        /// Value shows the percentage from DoubleValue with a leading plus sign; the icon is chosen
        /// from TypeId read as a black market item id.
        /// </summary>
        protected virtual void SetIncreasePowerItem()
        {
            ItemsQuantity.Set(Params.Count);
            Value.SetFormat("+{0}", Localizer.Instance.Localize("forms-global-variableWithPercentage", Params.DoubleValue));
            IconIndex.Set(BlackMarketItemHelper.GetIncreasePowerIconIndex((BlackMarketItemId) Params.TypeId));
            Info.Set(Params.StringValue); 
            Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration), DateFormatModes.Short, false, false, false, false));
            ShowQuantityForTournament.Set(Params.Count > 1);
        }

        /// <summary>
        /// Reads technology and rareness either from the raw parameters or from a sealed quest
        /// chest, then maps them to tier and rarity selectors.
        /// </summary>
        protected virtual void SetInventoryItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            var technologyTypeId = default(TechnologyTypeId);
            var rareness = 0;

            // Without a quest item, TypeId and DoubleValue give the technology and rareness. A
            // sealed quest item on a chest uses its own tier and rareness. Any other quest item
            // keeps technology 0 and rareness 0 and leaves Info unchanged.
            if (Params.QuestInventoryItem == null)
            {
                technologyTypeId = (TechnologyTypeId) Params.TypeId;
                rareness = (int) Params.DoubleValue;
                Info.Set(Params.StringValue);
            }
            else if (Params.QuestInventoryItem.IsSealed && Params.Trophy == Types.InventoryChest)
            {
                technologyTypeId = (TechnologyTypeId) Params.QuestInventoryItem.Tier;
                rareness = (int) Params.QuestInventoryItem.Rareness;
                var inventoryItem = StaticData.Current.InventoryData.GetInventoryItem(Params.QuestInventoryItem.Group, Params.QuestInventoryItem.Rareness, (int)Params.QuestInventoryItem.Tier);
                Info.Set(BlackMarketItemHelper.GetInventoryItemText(technologyTypeId));
                if (inventoryItem != null) InventoryItem.Set(inventoryItem.Id);
            }

            // With technology still 0 (a non-sealed quest item) the tier selector is whatever the
            // helper returns for 0, and rarity is 0.
            ChestTier.Set(BlackMarketItemHelper.GetInventoryItemTypeId(technologyTypeId, true));
            ChestRarity.Set(rareness);
            Weight = Params.Weight;
        }

        /// <summary>
        /// Keys take their race selector and text from the required technology and their rarity
        /// from the key data. Params.InventoryKey is read without a null check.
        /// </summary>
        protected virtual void SetInventoryKey()
        {
            Value.Set(GetFormatedValue(Params.Count));
            var technologyTypeId = (TechnologyTypeId) Params.InventoryKey.RequiredTechnology;
            Info.Set(BlackMarketItemHelper.GetInventoryItemText(technologyTypeId));
            KeyRarity.Set((int) Params.InventoryKey.Rareness);
            KeyRace.Set(BlackMarketItemHelper.GetInventoryItemTypeId(technologyTypeId, false));
        }

        /// <summary>
        /// Experience, antigen, skill points and VIP points carry their amount in DoubleValue. Only
        /// the texts differ per type; value, title, visibility and weight are shared.
        /// </summary>
        protected virtual void SetPointsItem()
        {
            switch (Params.Trophy)
            {
                case Types.Experience:
                    Description.SetLocalizedValue("forms-battleResult-trophy-experiance");
                    Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-experience", Params.DoubleValue);
                    break;

                case Types.Antigen:
                    Description.SetLocalizedValue("forms-battleResult-trophy-antigen");
                    break;

                case Types.SkillPoints:
                    Info.SetLocalizedValue("forms-blackMarket-protoCrystals-skillPoint");
                    break;

                case Types.VipPoints:
                    Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipPoints", Params.DoubleValue);
                    break;

                default:
                    break;
            }
            // The amount comes from DoubleValue, not Count, for every points type.
            Value.Set(GetFormatedValue(Params.DoubleValue));
            Title.Set(TrophyHelper.SetName(Params.Trophy, null, Params.DoubleValue));
            TitleVisibility.Set(true);
            Weight = Params.Weight;
        }

        /// <summary>
        /// The item name is read from one fixed black market entry whatever TypeId holds. If that
        /// entry is missing, Info stays as it was.
        /// </summary>
        protected virtual void SetAdditionalRaidLocationsItem()
        {
            TitleVisibility.Set(true);
            ItemsQuantity.Set(Params.Count);
            Value.Set(Params.Count);
            var item = StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.AdditionalRaidLocation5A5D);
            if (item != null)
                Info.Set(item.Name);
        }

        /// <summary>
        /// Rating trophies set only the rating selector and value; title visibility keeps its
        /// previous state.
        /// </summary>
        protected virtual void SetRatingItem()
        {
            RatingType.Set((int)Params.Rating);
            Value.Set(GetFormatedValue(Params.DoubleValue));
        }

        /// <summary>
        /// The daily quest kind doubles as the icon index.
        /// </summary>
        private void SetResetDailyItem()
        {
            IconIndex.Set(Params.DailyQuestKind);
            Value.Set(Params.Count);
            Info.Set(Params.StringValue);
        }

        /// <summary>
        /// Shared numeric fields are filled first, then the localized resource name becomes the
        /// description and is passed, with the floored amount and count, to SetResourcesInfo.
        /// </summary>
        protected virtual void SetResourceItem()
        {
            SetResourceItemParameters();
            var resource = GetResourcesDescription(Params.Resource);
            Description.Set(resource);
            SetResourcesInfo(resource, Math.Floor(Params.DoubleValue), Params.Count);
        }

        /// <summary>
        /// Maps the three dragon resource ids to localization keys.
        /// </summary>
        private static string GetDragonResourcesDescription(DragonResourceTypeId typeId)
        {
            string name;
            switch (typeId)
            {
                case DragonResourceTypeId.Jade:
                    name = "common-dragonResources-jade";
                    break;
                case DragonResourceTypeId.Opal:
                    name = "common-dragonResources-opal";
                    break;
                case DragonResourceTypeId.Ruby:
                    name = "common-dragonResources-ruby";
                    break;
                // Unknown ids return an empty string without calling the localizer.
                default:
                    return String.Empty;
            }
            return Localizer.Instance.Localize(name);
        }

        /// <summary>
        /// Maps resource ids to localization keys. Any other resource type gets an empty
        /// description.
        /// </summary>
        protected static string GetResourcesDescription(ResourceTypeId typeId)
        {
            string name;
            switch (typeId)
            {
                case ResourceTypeId.Money:
                    name = "forms-radar-resourceType-money";
                    break;
                case ResourceTypeId.Uranium:
                    name = "forms-radar-resourceType-uranium";
                    break;
                case ResourceTypeId.Titanite:
                    name = "forms-radar-resourceType-titanite";
                    break;
                case ResourceTypeId.GoldMoney:
                    name = "forms-radar-resourceType-goldMoney";
                    break;
                case ResourceTypeId.BlackCrystals:
                    name = "forms-blackMarket-protoCrystalsTabName";
                    break;
                case ResourceTypeId.Biochips:
                    name = "forms-radar-resourceType-biochips";
                    break;
                case ResourceTypeId.ConstructionItems:
                    name = "forms-radar-resourceType-constructionItems";
                    break;
                default:
                    return String.Empty;
            }
            return Localizer.Instance.Localize(name);
        }

        /// <summary>
        /// True for types in the shared ItemsWithTopIndex set, and for plain resources when Count
        /// is at most 1. Set combines this with its own showQuantity.
        /// </summary>
        protected virtual bool CheckTopIndexVisibility(Types trophyType)
        {
            // For resources, Count 1 passes this check; Count 0 passes too but is dropped by
            // showQuantity in Set, and Count 2 fails unless Resources is in the shared set.
            if (ItemsWithTopIndex.Contains(trophyType) || (trophyType == Types.Resources && Params.Count <= 1))
                return true;
            return false;
        }

        /// <summary>
        /// Virtual so subclasses can build a different info line; the count argument is not used
        /// here.
        /// </summary>
        protected virtual void SetResourcesInfo(string resource, double value, long count)
        {
            Info.SetLocalizedValue("controls-trophyItem-resourceInfo", resource, value);
        }

        /// <summary>
        /// Fills the value, badges, resource type, title, quantity and weight shared by resource
        /// tiles.
        /// </summary>
        protected virtual void SetResourceItemParameters()
        {
            var value = (long) Math.Floor(Params.DoubleValue);
            // Gold money is shown as the plain floored integer and never goes through
            // GetFormatedValue, e.g. 1500 stays "1500" even when number formatting is required.
            Value.Set(Params.Resource == ResourceTypeId.GoldMoney ? value.ToString(CultureInfo.InvariantCulture) : GetFormatedValue(value));
            // Both the top index and the tournament quantity badge show for any positive count
            // here, unlike other types that need more than one.
            ShowTopIndex.Set(Params.Count > 0);
            ShowQuantityForTournament.Set(Params.Count > 0);
            ResourceType.Set((int) Params.Resource);
            Title.Set(Params.DoubleValue);
            ItemsQuantity.Set(GetFormatedValue(Params.Count));
            Weight = Params.Weight;
        }

        /// <summary>
        /// Shield duration is formatted once and used for Value, Duration and the Info format. The
        /// description picks one of two texts depending on whether the item's effect is full user
        /// protection.
        /// </summary>
        private void SetShields()
        {
            var time = FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration), DateFormatModes.Short, false, false, false, false);
            
            Value.Set(time);
            Duration.Set(time);
            TitleVisibility.Set(true);
                
            var id = (BlackMarketItemId) Params.TypeId;
            
            IconIndex.Set(ShieldHelper.GetIconBgIndex(id));
                
            var description = ShieldHelper.GetShieldItemDescriptionText(ShieldHelper.GetEffectType(id) == EffectTypeId.UserFullProtection);

            // Params.StringValue is used as the format string, with the duration text as its
            // argument.
            Info.SetFormat(Params.StringValue, time);
            Description.Set(description);
            ItemsQuantity.Set(Params.Count);
            ShowQuantityForTournament.Set(Params.Count > 1);
        }

        /// <summary>
        /// Alliance buff and debuff tiles differ only in the localization key used for both
        /// Description and Info.
        /// </summary>
        private void SetAllianceBuffItem()
        {
            Value.Set(Params.Count);
            Title.Set(Params.Count);
            var value = Localizer.Instance.Localize("forms-tournament-allianceFlags-allianceBuff-title");
            Description.Set(value);
            Info.Set(value);
            Weight = Params.Weight;
        }

        private void SetAllianceDebuffItem()
        {
            Value.Set(Params.Count);
            Title.Set(Params.Count);
            var value = Localizer.Instance.Localize("forms-tournament-allianceFlags-allianceDebuff-title");
            Description.Set(value);
            Info.Set(value);
            Weight = Params.Weight;
        }

        /// <summary>
        /// Directed teleports use selector 1 and one text; random teleports use 0 and another.
        /// </summary>
        public virtual void SetSectorTeleportItem()
        {
            SectorTeleportTypeId.Set(Params.SectorTeleportDirectedType ? 1 : 0);
            Value.Set(GetFormatedValue(Params.Count));
            var text = Localizer.Instance.Localize(Params.SectorTeleportDirectedType ? "controls-trophyItem-directedSectorTeleportInfo" : "controls-trophyItem-randomSectorTeleportInfo");
            Info.Set(text);
            Description.Set(text);
            TitleVisibility.Set(true);
        }


        /// <summary>
        /// Alliance city teleports show the count and one fixed localized text.
        /// </summary>
        public virtual void SetAllianceCityTeleportItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            var text = Localizer.Instance.Localize("controls-trophyItem-allianceCityTeleportItem");
            Info.Set(text);
            Description.Set(text);
        }

        /// <summary>
        /// Shows the duration from Params.Duration in full format. Name and description come from
        /// the black market entry for TypeId; both stay empty if none exists. The description is
        /// formatted with the count.
        /// </summary>
        private void SetTemporalBreaker()
        {
            var time = FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration), DateFormatModes.Full, false, false, true, false);
            Value.Set(time);
            Duration.Set(time);
            TitleVisibility.Set(true);

            var buffTypeNameId = Params.TypeId;
            var infoText = string.Empty;
            var descriptionText = string.Empty;
            
            var item = StaticData.Current.BlackMarketData.GetType(buffTypeNameId);
            
            if (item != null)
            {
                infoText = item.Name;
                descriptionText = item.Description;
            }
            
            Info.SetFormat(infoText, time);
            Description.SetFormat(descriptionText, Params.Count);
            ItemsQuantity.Set(Params.Count);
            ShowQuantityForTournament.Set(Params.Count > 1);
        }

        /// <summary>
        /// Same flow as SetTemporalBreaker, applied to researcher items.
        /// </summary>
        private void SetTemporalResearcher()
        {
            var time = FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration), DateFormatModes.Full, false, false, true, false);
            Value.Set(time);
            Duration.Set(time);
            TitleVisibility.Set(true);

            var buffTypeNameId = Params.TypeId;
            var infoText = string.Empty;
            var descriptionText = string.Empty;
            
            var item = StaticData.Current.BlackMarketData.GetType(buffTypeNameId);
            
            if (item != null)
            {
                infoText = item.Name;
                descriptionText = item.Description;
            }
            
            Info.SetFormat(infoText, time);
            Description.SetFormat(descriptionText, Params.Count);
            ItemsQuantity.Set(Params.Count);
            ShowQuantityForTournament.Set(Params.Count > 1);
        }

        /// <summary>
        /// Unlike the other temporal items, the duration comes from the static entry's worker data,
        /// not from Params.Duration, so a missing entry leaves every text empty.
        /// </summary>
        private void SetTemporalWorker()
        {
            var infoText = string.Empty;
            var descriptionText = string.Empty;
            var time = string.Empty;

            var item = StaticData.Current.BlackMarketData.GetType(Params.TypeId);

            if (item != null)
            {
                infoText = item.Name;
                descriptionText = item.Description;
                time = FormatHelper.GetDateTimeString(item.ConstructionWorkersData.Duration, DateFormatModes.Full, false, false, true, false);
            }

            Value.Set(time); 
            Duration.Set(time);
            TitleVisibility.Set(true); 

            Info.SetFormat(infoText, time);
            Description.SetFormat(descriptionText, Params.Count);
            ItemsQuantity.Set(Params.Count);
            ShowQuantityForTournament.Set(Params.Count > 1);
        }

        /// <summary>
        /// Title is built from troop type and count and copied into Info. The description is the
        /// static object type's name, and the kind selector comes from the troop id.
        /// </summary>
        protected virtual void SetTroopItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            var trooopId = (int) Params.Troop;
            TroopsType.Set(trooopId);
            IconIndex.Set((int) TroopsItemHelper.GetTroopType(trooopId));
            Title.Set(TrophyHelper.SetName(Types.Troops, (int) Params.Troop, Params.Count));
            TitleVisibility.Set(true);
            // Copies the title just set, so it must run after Title.Set.
            Info.Set(Title.Value);
            Description.Set(StaticData.GetObjectType((int) Params.Troop).Name);
            TroopKindId.Set(TrophyHelper.GetTroopKingId(trooopId));
            Weight = Params.Weight;
        }

        /// <summary>
        /// The black market id is a fixed base plus Params.TypeId, e.g. TypeId 2 gives 10057. The
        /// same id selects both the name and the icon.
        /// </summary>
        protected virtual void SetAutoMoveTroopsBunkerItem()
        {
            var time = FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(Params.Duration), DateFormatModes.Short, false, false, false, false);
            Value.Set(time);
            TitleVisibility.Set(true);
            var buffType = (BlackMarketItemId) (10055 + Params.TypeId);
            var item = StaticData.Current.BlackMarketData.GetType((int)buffType);
            if (item != null)
                Info.Set(item.Name);
            IconIndex.Set(TrophyHelper.GetAutoMoveTroopsBunkerIconId(buffType));
            Duration.Set(time);
            ItemsQuantity.Set(Params.Count);
            ShowQuantityForTournament.Set(Params.Count > 1);
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// The three sector upgrade kinds get icon 0, 1 or 2 and their own text. Any other kind
        /// sets only Value, leaving IconIndex and Info as they were.
        /// </summary>
        protected void SetSectorUpgradeItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            switch (Params.UpdateSectorType)
            {
                case UpdateSectorType.SelectCharacter:
                    IconIndex.Set(0);
                    Info.SetLocalizedValue("controls-trophyItem-selectCharacterItem");
                    break;
                case UpdateSectorType.Rename:
                    IconIndex.Set(1);
                    Info.SetLocalizedValue("controls-trophyItem-renameSectorItem");
                    break;
                case UpdateSectorType.SetAvatar:
                    IconIndex.Set(2);
                    Info.SetLocalizedValue("controls-trophyItem-changeAvatarItem");
                    break;
            }
        }

        /// <summary>
        /// Value is the pack count times the per-pack amount, e.g. Count 2 and DoubleValue 500 show
        /// 1000.
        /// </summary>
        protected void SetUpgradePackItem()
        {
            UpgradePackTypeId.Set((int)BlackMarketItemHelper.GetBlackMarketPackIconType(Params.PackType));
            Value.Set(GetFormatedValue(Params.Count*Params.DoubleValue));
            var text = TrophyHelper.GetUpgradePackDescription(Params.PackType);
            Info.Set(text);
            Description.Set(text);
            TitleVisibility.Set(true);
        }

        /// <summary>
        /// Handles VIP points, VIP activators, workers, construction blocks and robberies. Value
        /// starts as the formatted count; some cases replace it. Robberies match no case and get
        /// only that value and the weight.
        /// </summary>
        protected virtual void SetVipItem()
        {
            Value.Set(GetFormatedValue(Params.Count));
            switch (Params.Trophy)
            {
                case Types.VipPointsItem:
                    VipIndex.Set(TrophyHelper.GetVipPointsType((int) Params.DoubleValue));
                    PointsQuantity.Set((int) Params.DoubleValue);
                    // Total points is per-item points times count, e.g. 50 × 3 = 150, cut to int.
                    TotalPointsQuantity.Set((int) (Params.DoubleValue*Params.Count));
                    Title.Set(TrophyHelper.SetName(Params.Trophy, null, Params.DoubleValue));
                    TitleVisibility.Set(true);
                    Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipPoints", Params.Count);
                    ItemsQuantity.Set(GetFormatedValue(Params.Count));
                    Value.Set(GetFormatedValue(Params.Count));
                    break;

                case Types.VipActivator:
                    ShowQuantityForTournament.Set(Params.Count > 1);
                    VipIndex.Set(TrophyHelper.GetVipActivatorType((int) Params.DoubleValue));
                    // For activators DoubleValue is a duration in seconds. It becomes the
                    // full-format title and the short period text shown as Value.
                    Title.Set(GetTimeString(Params.DoubleValue, false));
                    ItemsQuantity.Set(GetFormatedValue(Params.Count));
                    Value.Set(BlackMarketItemHelper.GetUsualPeriodString(TimeSpan.FromSeconds(Params.DoubleValue)));
                    TitleVisibility.Set(true);
                    Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipActivators", Params.Count.ToString(CultureInfo.InvariantCulture));
                    break;

                case Types.Worker:
                    Info.SetLocalizedValue("forms-buildingShop-workers_workerName");
                    break;

                // Construction blocks show their amount from DoubleValue instead of the count.
                case Types.ConstructionBlocks:
                    Value.Set(GetFormatedValue(Params.DoubleValue));
                    Info.SetLocalizedValue("controls-trophyItem-constructionBlocks");
                    break;
            }

            Weight = Params.Weight;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Formats seconds as a full date-time string; ignoreWeeks is passed to the helper's
        /// matching flag.
        /// </summary>
        protected string GetTimeString(double value, bool ignoreWeeks)
        {
            return FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(value), DateFormatModes.Full, false, true, ignoreWeeks, false);
        }

        /// <summary>
        /// With NumberFormatRequired the helper formats the number with a threshold of 1000.
        /// Otherwise the value is floored and printed invariantly, e.g. 1234.7 becomes "1234".
        /// </summary>
        protected string GetFormatedValue(double value)
        {
            return Params.NumberFormatRequired ? FormatHelper.FormatNumber(value, 1000) : Math.Floor(value).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Entry point. It stores the parameters, fills the fields every type shares, dispatches on
        /// the trophy type, then sets quantity visibility and the background last so they see what
        /// the setup methods wrote.
        /// </summary>
        public virtual void Set(UserReadGuard user, Mobile.ViewModel.Base.Forms.Questinfo.Trophies.Parameters value)
        {
            // A null argument is ignored and all earlier state stays.
            if (value == null)
                return;

            Params = value;

            // These shared fields are written before dispatch, so setup methods may overwrite
            // them; SetDragonResources does so with Count.
            Index.Set(value.Index);
            Count.Set((int) Params.Count);
            TrophyType.Set((int) value.Trophy);
            // Value and duration visibility come from shared type sets, not from the setup
            // methods.
            ShowValue.Set(!DoNotShowValueInTournamentItems.Contains(value.Trophy));
            ShowDuration.Set(ItemsWithValueAndDuration.Contains(value.Trophy));

            // Quantity shows only for positive counts. DiscardSkill turns it off below whatever
            // the count.
            var showQuantity = Params.Count > 0;

            // Trophy types without a case here get only the shared fields, the quantity flag and
            // the background.
            switch (value.Trophy)
            {
                case Types.Resources:
                    SetResourceItem();
                    break;
                
                case Types.Troops:
                    SetTroopItem();
                    break;
                
                case Types.Rating:
                    SetRatingItem();
                    break;
                
                case Types.Gem:
                case Types.GemChest:
                case Types.GemRemoval:
                case Types.GemSlotKey:
                    SetGemItem();
                    break;
                
                case Types.ResourceBoost:
                case Types.TimeBoost:
                case Types.TroopsBoost:
                case Types.ConsumptionReduce:
                case Types.TowerBoostItem:
                    SetBoostItem();
                    break;
                
                case Types.Worker:
                case Types.VipActivator:
                case Types.VipPointsItem:
                case Types.ConstructionBlocks:
                case Types.Robberies:
                    SetVipItem();
                    break;
                
                case Types.Experience:
                case Types.SkillPoints:
                case Types.Antigen:
                case Types.VipPoints:
                    SetPointsItem();
                    break;
                
                case Types.GlobalQuestBonus:
                case Types.PvpPoints:
                case Types.TournamentPoints:
                    SetGlobalEventTrophy(user);
                    break;

                case Types.SectorTeleport:
                    SetSectorTeleportItem();
                    break;

                case Types.AllianceCityTeleportItem:
                    SetAllianceCityTeleportItem();
                    break;

                case Types.UpgradePack:
                    SetUpgradePackItem();
                    break;

                case Types.InventoryItem:
                case Types.InventoryChest:
                    SetInventoryItem();
                    break;

                case Types.InventoryKey:
                    SetInventoryKey();
                    break;

                case Types.DiscardSkill:
                    showQuantity = false;
                    SetDiscardSkillItem();
                    break;

                case Types.SectorUpgradeItem:
                    SetSectorUpgradeItem();
                    break;

                case Types.ResetDaily:
                    SetResetDailyItem();
                    break;

                case Types.CancelUnitItem:
                    SetCancelUnitItem();
                    break;
                
                case Types.AutoMoveTroopsBunkerItem:
                    SetAutoMoveTroopsBunkerItem();
                    break;

                case Types.AdditionalRaidLocationsItem:
                    SetAdditionalRaidLocationsItem();
                    break;

                case Types.IncreasePowerItem:
                    SetIncreasePowerItem();
                    break;

                case Types.DragonResources:
                    SetDragonResources();
                    break;

                case Types.AllianceResources:
                    SetAllianceResources();
                    break;

                case Types.AllianceBuffItem:
                    SetAllianceBuffItem();
                    break;

                case Types.AllianceDebuffItem:
                    SetAllianceDebuffItem();
                    break;

                case Types.AllianceFlagItem:
                    SetAllianceFlagItem(user);
                    break;

                case Types.AlliancePointsItem:
                    SetAlliancePointsItem(user);
                    break;

                case Types.Shields:
                    SetShields();
                    break;

                case Types.TemporalResearcher:
                    SetTemporalResearcher();
                    break;

                case Types.TemporalBreaker:
                    SetTemporalBreaker();
                    break;

                case Types.TemporalWorker:
                    SetTemporalWorker();
                    break;
            }

            // Both conditions must hold: the type allows a top index, and showQuantity was not
            // cleared.
            ShowQuantity.Set(CheckTopIndexVisibility(value.Trophy) && showQuantity);
            // Runs last so a subclass override can depend on everything Set has written.
            SetBackgroundTypeId();
        }
        
        /// <summary>
        /// Every tile from this class uses the received-item background; subclasses override this
        /// to change it.
        /// </summary>
        protected virtual void SetBackgroundTypeId()
        {
            BackgroundTypeId.Set((int)UserItemsBackgroundType.ReceivedItem);
        }

        #endregion

        #region ButtonEvents

        /// <summary>
        /// Acts on the TrophyType stored by the last Set; other types ignore the tap.
        /// </summary>
        public void OnClick()
        {
            switch ((Types) TrophyType.Value)
            {
                case Types.Gem:
                    // Uses the callback copied in the Gem branch; it is invoked without a null
                    // check.
                    OnGemSelectedAction.Invoke(GemControl.Id, GemControl.TypeId, GemControl.Level);
                    break;

                case Types.Troops:
                    // Opening the unit form is skipped while an alert popup is open. Otherwise all
                    // popups close first so the form is not covered.
                    if (AppViewModel.Alerts.OpenedPopupType == null)
                    {
                        AppViewModel.Popups.CloseAllPopups();
                        var unitType = StaticData.GetObjectType(TroopsType.Value);
                        AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(unitType, UnitInfoContext.UnitSource.NonBuyingSource, null, TroopsOwnerType.Own));
                    }
                    break;
                
                // Before opening a chest the gem lab building must exist and not be locked below
                // its max level. Then the user confirms, with a two-way choice when more than one
                // chest is stacked.
                case Types.GemChest:
                    if (!GemChestCantBeOpen)
                    {
                        // The user read guard is released at the end of this block, before any
                        // dialog opens or command runs.
                        using (var user = AppModel.ReadUser())
                        {
                            var observatory = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab);

                            // Without the building the tap does nothing.
                            if (observatory == null)
                            {
                                return;
                            }
                            
                            var isLocked = observatory.Buyable.IsLocked;
                            // Max level means the current level equals the number of levels in the
                            // building's sale info.
                            var isMaxLevel = observatory.Level == observatory.Type.SaleableInfo.LevelsCount;

                            if (isLocked && !isMaxLevel)
                            {
                                // The alert shows the user level required for the building's next
                                // level.
                                var requiredLevel = observatory.Type.SaleableInfo
                                    .GetLevelInfo<SaleableLevelInfo>(observatory.Level + 1).RequiredUserLevel;

                                AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
                                {
                                    Message = Localizer.Instance.Localize("popup-openGemChest-gemLabLocked", requiredLevel),
                                    Buttons = DialogResult.Ok
                                });
                                
                                return;
                            }    
                        }    
                        
                        // A single chest gets a Yes/No confirmation, and only Yes opens it.
                        if (ChestCount == 1)
                        {
                            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-openChestPopup-conformationMessage"), DialogResult.Yes | DialogResult.No, true,
                                result =>
                                {
                                    if (result == DialogResult.Yes)
                                    {
                                        OpenChest(ChestId, ChestCount);
                                    }
                                }, null, null, false, ButtonColor.Red);
                        }
                        else
                        {
                            // For stacks, Yes (labeled open all) opens ChestCount chests, and Ok
                            // (labeled with the single-open text) opens one through the default
                            // count of 1.
                            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-Text"), DialogResult.Ok | DialogResult.Yes, true,
                                result =>
                                {
                                    switch (result)
                                    {
                                        case DialogResult.Yes:
                                            OpenChest(ChestId, ChestCount);
                                            break;
                                        case DialogResult.Ok:
                                            OpenChest(ChestId);
                                            break;
                                    }
                                }, Localizer.Instance.Localize("popup-openChestPopup-conformationMessage-openMoreThenOneChest-buttonOpenAll"),
                                Localizer.Instance.Localize("forms-gems-craftingGemsControl-popupButtonOpenChestName"), false, ButtonColor.Red);
                        }
                    }   
                    break;
            }
        }

        #endregion
    }
}
