/*
 * View-model behind the alliance city info tab. It exposes bindable properties for the city's
 * name, level, cash, next-level requirements, dome protection countdown, upgrade progress and
 * boost price, and it handles the tab's buttons. Initialize fills level data from static tables
 * once, and Subscribe listens for city and buyable-state changes. Subscribe also turns on per-tick
 * normalization updates, but only while the protection period or an upgrade is running. Refresh
 * reads the user's city and runs its setters in a fixed order, while RefreshOnNormalized updates
 * only the timer texts. Every action first checks for alliance dissolution and trial membership,
 * then opens a popup or runs a command whose completion marks the context dirty and resubscribes.
 */
using System;
using System.Linq;
using System.Reflection;

using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    public partial class AllianceCityInfoTabContext : RefreshableContext
    {
        #region Shared
        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty AllianceCashCount = new IntProperty();
        public readonly StringProperty MapPos = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsMaxLevel = new BoolProperty();
        public readonly IntProperty MaxLevel = new IntProperty();
        public readonly IntProperty ImageIndex = new IntProperty();
        public readonly StringProperty DomeLeftTime = new StringProperty();
        public readonly ContextList<AllianceCityLevelBorderListItemContext>
                      LevelBorders = new ContextList<AllianceCityLevelBorderListItemContext>();

        /// <summary>
        /// Copied from City.HasCityPermissions() on each Refresh.
        /// </summary>
        public readonly BoolProperty HasPermissions = new BoolProperty();
        /// <summary>
        /// This group through IsRequiredEnemyCityReduceLevelDone describes the requirements for the
        /// next level and is filled by SetRequirementsState. When no next level exists, the counts
        /// become 0 and the flags become false.
        /// </summary>
        public readonly IntProperty RequiredAllianceCash = new IntProperty();
        public readonly BoolProperty IsRequiredAllianceCashDone = new BoolProperty();
        public readonly IntProperty MinRatingPlace = new IntProperty();
        public readonly BoolProperty IsMinRatingPlaceDone = new BoolProperty();
        public readonly IntProperty RequiredEmittersCount = new IntProperty();
        public readonly IntProperty RequiredEmittersLevel = new IntProperty();
        public readonly BoolProperty IsRequiredEmitterLevelMax = new BoolProperty();
        public readonly BoolProperty IsRequiredEmittersCountDone = new BoolProperty();
        public readonly IntProperty RequiredEnemyCityReduceLevel = new IntProperty();
        public readonly BoolProperty IsRequiredEnemyCityReduceLevelDone = new BoolProperty();
        public readonly StringProperty LevelUpTime = new StringProperty();
        /// <summary>
        /// Seconds from the normalized time to UpgradeFinishTime, taken at Refresh. StartValue
        /// holds the city's Progress at that moment. Both are 0 when no upgrade is in progress.
        /// </summary>
        public readonly FloatProperty LeftTime = new FloatProperty();
        public readonly FloatProperty StartValue = new FloatProperty();
        /// <summary>
        /// Remaining upgrade time as text. It is empty when no upgrade is running or the finish
        /// time has passed.
        /// </summary>
        public readonly StringProperty DevelopTime = new StringProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        /// <summary>
        /// Holds ResourcesReturnUpgradeValue only when all four next-level requirements are met,
        /// and 0 otherwise.
        /// </summary>
        public readonly IntProperty ResourcesReturnPercent = new IntProperty();
        public readonly ContextList<AllianceCityTechnologyBonusItemContext>
                      TechnologiesBonuses = new ContextList<AllianceCityTechnologyBonusItemContext>();
        public readonly IntProperty InfluenceBonus = new IntProperty();
        public readonly IntProperty CityInfluenceBonus = new IntProperty();
        public readonly IntProperty BonusAllianceHelpMembers = new IntProperty();

        public InfoAllianceFlagContext InfoFlag = new InfoAllianceFlagContext();

        /// <summary>
        /// Flipped by OnButtonInfoClick.
        /// </summary>
        public readonly BoolProperty ShowDescriptionUpgradeWarning = new BoolProperty();
        /// <summary>
        /// Flipped by OnCityLockClick.
        /// </summary>
        public readonly BoolProperty ShowCityLockDescription = new BoolProperty();
        /// <summary>
        /// Filled once in Initialize with the indices 0 to _maxLevel - 1, one item per level.
        /// </summary>
        public readonly ContextList<AllianceCityLevelProgressItem>
                      LevelRangeList = new ContextList<AllianceCityLevelProgressItem>();

        /// <summary>
        /// The first entry of DowngradeLevels.
        /// </summary>
        public readonly IntProperty LevelDowngradeBarier = new IntProperty();
        public readonly BoolProperty IsUpgradeCityInProgress = new BoolProperty();
        /// <summary>
        /// Both return values are static coefficients scaled to percent and truncated by the int
        /// cast. For example, 0.5 becomes 50.
        /// </summary>
        public readonly IntProperty ResourcesReturnValue = new IntProperty();
        public readonly IntProperty ResourcesReturnUpgradeValue = new IntProperty();

        #endregion
    }

    public partial class AllianceCityInfoTabContext : RefreshableContext
    {
        /// <summary>
        /// Records whether the last Subscribe enabled normalization updates. ResubscribeIfNeeded
        /// compares it against the current need.
        /// </summary>
        bool _isWorkingOnNormalize;
        /// <summary>
        /// The number of level infos, used as the maximum level. A city whose Level equals this
        /// count is at max level.
        /// </summary>
        int _maxLevel;

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cached on each Refresh so that OnCityImageClick can open the map without reading the
        /// user again.
        /// </summary>
        MapPos _cityMapPos;

        #region Overrided: Initialze, Subscribe, Refresh

        protected override void Initialize(UserReadGuard user)
        {
            // Must be set before LevelRangeList, which is sized from it.
            _maxLevel = StaticData.Current.AllianceCityData.CityLevelInfos.Count;
            LevelRangeList.Set(Enumerable.Range(0, _maxLevel));
            // DowngradeLevels needs at least one entry, because First throws on an empty sequence.
            LevelDowngradeBarier.Set(StaticData.Current.AllianceCityData.DowngradeLevels.First());
            ResourcesReturnValue.Set((int)(StaticData.Current.AllianceCityData.DowngradeReturnResourceCoeff * 100));
            ResourcesReturnUpgradeValue.Set((int)(StaticData.Current.AllianceCityData.DowngradeWhenUpgradeReturnResourcesCoeff * 100));

            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAllianceCity);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Reset before any early return, so a flag set by an earlier subscription doesn't
            // linger.
            _isWorkingOnNormalize = false;
            Subscriber.Enable(user.Alliance.City.OnChanged);
            Subscriber.Enable(user.Alliance.City.Buyable.OnChanged);

            // A null creation time returns before the normalization subscription and the tower
            // loading, which leaves the flag false.
            if (user.Alliance.City.TimeCreated == null)
            {
                Log.Error("AllianceCity creation time is null");
                return;
            }

            // Protection ends at creation time plus the configured hours. For example, a city
            // created at 10:00 with a 24-hour period still has 19 hours left at 15:00 the same
            // day, so the tick updates are enabled.
            var timeSpan = user.Alliance.City.TimeCreated.Value.AddHours(StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours) - user.Normalization.Time;
            if (timeSpan.Ticks > 0 || user.Alliance.City.IsAllianceCityUpgrading)
            {
                Subscriber.EnableOnNormalized(user);
                _isWorkingOnNormalize = true;
            }

            LoadOccupiedTowersIfNeeded(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // Only the dome and upgrade timer texts change per tick, so the full Refresh is
            // skipped here.
            SetDynamicNewInfo(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var coreInfo = user.Alliance.City;
            // Returns without touching any property, so the values from the previous refresh stay
            // shown.
            if (!user.Alliance.City.HasAllianceCity)
            {
                Log.Error("User doesn't have alliance or user's alliance doesn't have alliance city");
                return;
            }

            var allianceNotes = AppModel.AllianceNotes[user.Alliance.Id];
            // The emblem is set only when notes for this alliance are available.
            if (allianceNotes != null)
                AllianceEmblem.Set(allianceNotes.Logo, user.Alliance.Id, user.Alliance.Name);

            var cityData = StaticData.Current.AllianceCityData;
            var isMaxLevel = coreInfo.Level == _maxLevel;
            var downgradeLevels = cityData.DowngradeLevels;

            Name.Set(coreInfo.Name);

            Level.Set(coreInfo.Level);
            MaxLevel.Set(_maxLevel);
            IsMaxLevel.Set(isMaxLevel);

            AllianceCashCount.Set((int)coreInfo.Resources.Cash);
            _cityMapPos = coreInfo.MapPos;
            MapPos.Set(LocationsHelper.GetMapPosString(_cityMapPos));
            // Arguments are the current level, the max level, the first downgrade level, the
            // second downgrade level (or the max level when only one exists) and the highest level
            // reached. For example, with DowngradeLevels [3] the fourth argument is _maxLevel.
            Description.SetLocalizedValue("forms-allianceCityInfo-description",
                                          coreInfo.Level, _maxLevel,
                                          downgradeLevels[0], downgradeLevels.Count <= 1?_maxLevel:downgradeLevels[1],
                                          coreInfo.HighestLevel);

            // Looked up with the level just stored. A null result means no level info exists, and
            // then the help bonus is 0.
            var allianceCityLevelInfo = StaticData.Current.AllianceCityData.GetCityLevelInfo(Level);
            var isCityStatController = allianceCityLevelInfo != null;

            HasPermissions.Set(user.Alliance.City.HasCityPermissions());

            ImageIndex.Set(cityData.GetCityStateByLevel(coreInfo.Level));
            InfluenceBonus.Set((int)coreInfo.Technology.GetTechnInfluencePercents());
            CityInfluenceBonus.Set(coreInfo.GetCityInfluenceBonus());

            // The bonus shows only when level info exists and alliance help is enabled.
            BonusAllianceHelpMembers.Set(isCityStatController && user.Alliance.Help.IsEnabled ? allianceCityLevelInfo.BonusHelpMembers : 0);

            // The setters fill all properties first, and ResubscribeIfNeeded runs last because it
            // may mark the context dirty and resubscribe.
            SetProgressInitValues(user);
            SetRequirementsState(user);
            SetDynamicNewInfo(user);
            SetTechnologiesBonusesList(user);
            FillBorders(user);
            ResubscribeIfNeeded(user);
        }

        void ResubscribeIfNeeded(UserReadGuard user)
        {
            // Protection counts only when a creation time exists and its protection end is still
            // in the future.
            var hasProtection = user.Alliance.City.TimeCreated.HasValue &&
                                (user.Alliance.City.TimeCreated.Value.AddHours(StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours) - user.Normalization.Time).TotalMilliseconds > 0;

            // Normalization is needed during an upgrade, or during protection otherwise. The XOR
            // is true when the current subscription differs from that need. For example, if
            // protection expired while the flag was true, true ^ false forces a resubscribe, and
            // that Subscribe call leaves tick updates off.
            if (_isWorkingOnNormalize ^ (user.Alliance.City.IsAllianceCityUpgrading ? true : hasProtection))
                MarkAsDirtyAndResubscribe();
        }

        protected void FillBorders(UserReadGuard user)
        {
            // Builds one item per downgrade level and checks it when the city has reached that
            // level. For example, with levels [3, 6] and a city at level 4, 3 is checked and 6 is
            // not.
            var stats = StaticData.Current.AllianceCityData.DowngradeLevels
                                  .Select(i => new AllianceCityLevelBorderListItemContext.State
                                  {
                                    Level = i,
                                    IsChecked = i <= user.Alliance.City.Level,
                                  });
            LevelBorders.Set(stats);
        }

        void LoadOccupiedTowersIfNeeded(UserReadGuard user)
        {
            var towerIds = user.Alliance.Towers.OccupiedTowerIds;
            if (towerIds == null || towerIds.Count == 0)
                return;

            // Requests only the occupied towers whose locations the user doesn't have loaded yet.
            var notLoadedIds = towerIds.Where(towerId => user.Locations[towerId] == null)
                                       .ToList();
            new GetOwnLocationsCmd(notLoadedIds).Execute();
        }

        void SetTechnologiesBonusesList(UserReadGuard user)
        {
            // A level-0 city shows no technology bonuses.
            if (user.Alliance.City.Level == 0)
            {
                TechnologiesBonuses.Clear();
                return;
            }
            var technologies = user.Alliance.City.Technology.Technologies;
            // Passes the type ids of the technologies whose level is above 0.
            TechnologiesBonuses.Set(user, technologies.
                                              Where(technology => technology.Level > 0).
                                              Select(technology => technology.TypeId));
        }

        void SetRequirementsState(UserReadGuard user)
        {
            var data = StaticData.Current.AllianceCityData;
            var coreInfo = user.Alliance.City;
            // Requirements always refer to the next level. A null result means the city is at the
            // last level, and every requirement is reset.
            var levelInfo = data.GetCityLevelInfo(coreInfo.Level + 1);
            if (levelInfo == null)
            {

                RequiredAllianceCash.Set(0);
                IsRequiredAllianceCashDone.Set(false);
                RequiredEmittersCount.Set(0);
                RequiredEmittersLevel.Set(0);
                IsRequiredEmitterLevelMax.Set(false);
                IsRequiredEmittersCountDone.Set(false);
                RequiredEnemyCityReduceLevel.Set(0);
                IsRequiredEnemyCityReduceLevelDone.Set(false);
                LevelUpTime.Set(string.Empty);
                ResourcesReturnPercent.Set(0);
                return;

            }

            var isCityUpgrading = user.Alliance.City.IsAllianceCityUpgrading;
            var highestLevel = coreInfo.HighestLevel;

            // While an upgrade runs, each requirement counts as met, because the upgrade has
            // already started.
            var hasEnoughCash = isCityUpgrading || coreInfo.Resources.Cash >= levelInfo.UpgradePriceCash;
            var hasTowers = isCityUpgrading || user.Alliance.City.Buyable.MissingEmittersCount == 0;
            
            // The key of the first required downgrade. It is 0, meaning no requirement, when the
            // collection is null or empty.
            var requiredDowngrade = levelInfo.RequiredDowngrades?.FirstOrDefault().Key ?? 0;

            // Met when the city is upgrading, when it is re-climbing below its highest level, when
            // nothing is required, or when some enemy downgrade key reaches the required one. For
            // example, if 5 is required and the keys are {3, 6}, the 6 satisfies it.
            var hasRequiredNerf = isCityUpgrading
                    || coreInfo.Level < highestLevel
                    || requiredDowngrade == 0
                    || user.Alliance.City.EnemyDowngrades.Any(pair => pair.Key >= requiredDowngrade);

            var minPlaceQuota = levelInfo.RequiredAllianceRank ?? 0;
            var hasRequiredMinRatingPlace = isCityUpgrading || GetIfMinPlaceDone(user);

            var canProgressChanged = hasEnoughCash &&
                                     hasRequiredNerf &&
                                     hasTowers &&
                                     hasRequiredMinRatingPlace;

            RequiredAllianceCash.Set((int)levelInfo.UpgradePriceCash);
            IsRequiredAllianceCashDone.Set(hasEnoughCash);
            RequiredEmittersCount.Set(levelInfo.RequiredEmittersCount ?? 0);
            RequiredEmittersLevel.Set(levelInfo.RequiredEmittersMinLevel ?? 0);
            // True only when a minimum emitter level is set and it equals the maximum tower level.
            IsRequiredEmitterLevelMax.Set(levelInfo.RequiredEmittersMinLevel == StaticData.Current.TowerData.MaximumTowerLevel && levelInfo.RequiredEmittersMinLevel != null);
            IsRequiredEmittersCountDone.Set(hasTowers);
            RequiredEnemyCityReduceLevel.Set(requiredDowngrade);
            IsRequiredEnemyCityReduceLevelDone.Set(hasRequiredNerf);
            MinRatingPlace.Set(minPlaceQuota);
            IsMinRatingPlaceDone.Set(hasRequiredMinRatingPlace);
            LevelUpTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromHours(levelInfo.UpgradeTimeHrs),
                                                           DateFormatModes.Full));
            // The return percent is shown only when the upgrade could proceed under all four
            // checks.
            ResourcesReturnPercent.Set(canProgressChanged ? (int)ResourcesReturnUpgradeValue : 0);
        }

        void SetProgressInitValues(UserReadGuard user)
        {
            // An upgrade counts as in progress only when both its start and its finish times are
            // present.
            IsUpgradeCityInProgress.Set(user.Alliance.City.UpgradeFinishTime.HasValue && user.Alliance.City.UpgradeStartTime.HasValue);

            if (!IsUpgradeCityInProgress)
            {
                LeftTime.Set(0);
                StartValue.Set(0);
            }
            else
            {
                var timeSpan = user.Alliance.City.UpgradeFinishTime.Value - user.Normalization.Time;
                LeftTime.Set((float)timeSpan.TotalSeconds);
                StartValue.Set((float)user.Alliance.City.Progress);
            }
        }

        void SetDynamicNewInfo(UserReadGuard user)
        {
            SetDomeState(user);
            SetCityUpgradeState(user);
        }

        void SetDomeState(UserReadGuard user)
        {
            // A missing creation time yields zero, which produces an empty countdown.
            var timeSpan = user.Alliance.City.TimeCreated == null ? TimeSpan.Zero : user.Alliance.City.TimeCreated.Value.AddHours(StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours) -
                                                                                    user.Normalization.Time;
            // Empty once protection has ended; otherwise the remaining time in short format.
            DomeLeftTime.Set(timeSpan.TotalMilliseconds <= 0 ? string.Empty : FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short));

        }

        void SetCityUpgradeState(UserReadGuard user)
        {
            // Cleared when the city isn't upgrading, has no finish time, or its finish time is
            // already past the normalized time.
            if (!user.Alliance.City.IsAllianceCityUpgrading ||
                user.Alliance.City.UpgradeFinishTime == null ||
                user.Alliance.City.UpgradeFinishTime < user.Normalization.Time)
            {
                DevelopTime.Set(string.Empty);
                BoostCost.Set(0);
                return;
            }

            var timeSpan = TimeSpan.FromTicks((user.Alliance.City.UpgradeFinishTime.Value - user.Normalization.Time).Ticks);
            DevelopTime.Set(FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.ThreeValues ));

            // The instant-finish price comes from the shop for the finish time, and its gold
            // amount is truncated to int.
            BoostCost.Set((int)(user.Shop.GetInstantAllianceCityPrice(user.Alliance.City.UpgradeFinishTime.Value).GoldMoney));
        }

        void ExecuteBoost()
        {
            // Runs as the confirm callback from OnBoostClick, and the form refreshes once the
            // command finishes.
            var cmd = new BoostCityUpgradeCmd();
            cmd.IfFinished(MarkAsDirtyAndResubscribe)
               .Execute();
        }

        /// <summary>
        /// Shows an alert and returns true when the user's alliance is being deleted, so the
        /// calling action stops.
        /// </summary>
        static bool CheckOnAllianceDissolution(UserReadGuard user)
        {
            if (!user.Alliance.HasAlliance || !user.Alliance.DeletionInProgress)
                return false;

            var message = Localizer.Instance.Localize("globalMap-allianceCity-dissolution-controlAlert");
            AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true, null,
                                                buttonColor: ButtonColor.Red);

            return true;
        }

        /// <summary>
        /// Shows an alert and returns true for a trial member, so the calling action stops.
        /// </summary>
        static bool CheckOnTrial(UserReadGuard user)
        {
            if (!user.Alliance.UserIsTrial)
                return false;

            var message = Localizer.Instance.Localize("alerts-allianceCity-userIsTrial");
            AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true, null,
                                                buttonColor: ButtonColor.Red);
            return true;
        }

        /// <summary>
        /// Needs a next-level info, because levelInfo is dereferenced without a null check.
        /// </summary>
        bool GetIfMinPlaceDone(UserReadGuard user)
        {
            var data = StaticData.Current.AllianceCityData;
            var coreInfo = user.Alliance.City;
            var levelInfo = data.GetCityLevelInfo(coreInfo.Level + 1);
            var minPlaceQuota = levelInfo.RequiredAllianceRank ?? 0;
            // RatingLevelPosition is zero-based, and -1 counts as unranked. For example, with a
            // quota of 10, position 9 is place 10 and passes, while -1 fails.
            return minPlaceQuota == 0 ||
                   user.Alliance.RatingLevelPosition != -1 && user.Alliance.RatingLevelPosition + 1 <= minPlaceQuota;
        }

        #endregion

        #region Events
        public void OnChangeName()
        {
            // The user read is released before the popup opens.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) ||
                    CheckOnTrial(user))
                    return;
            }

            AppViewModel.Popups.Open(PopupType.ChangeAllianceCityNamePopup);
        }

        public void OnGetMoreCash()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) ||
                    CheckOnTrial(user))
                    return;

                var missingResources = user.Alliance.City.Buyable.MissingResources;
                // Treated as already having enough cash when nothing is missing or the missing
                // cash isn't positive.
                var doAlreadyHaveMoreCash = missingResources == null || missingResources.Cash <= 0;

                if (doAlreadyHaveMoreCash)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-allianceCityInfo-enoughAllianceCash"),
                                                        DialogResult.Ok, true, null, buttonColor: ButtonColor.Red);
                }
                else
                {
                    // Opened from this button with CanUpgrade false.
                    AppViewModel.Popups.Open(PopupType.PurchaseAllianceCashPopup,
                                             new PurchaseAllianceCashPopupContext.State
                                             {
                                                 CanUpgrade=false
                                             });
                }
            }
        }

        public void OnUpgrade()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) ||
                    CheckOnTrial(user))
                    return;

                var missingResources = user.Alliance.City.Buyable;
                // Non-cash requirements are checked before cash, so a lack of cash alone leads to
                // the purchase popup and not to the requirements alert.
                if ((missingResources.MissingDowngrades != null && missingResources.MissingDowngrades.Count > 0) ||
                    missingResources.MissingEmittersCount > 0 ||
                    (missingResources.MissingTechnologies != null && missingResources.MissingTechnologies.Count > 0) ||
                    !GetIfMinPlaceDone(user))
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceCityInfo-requirementsAreNotDone"),
                                                        DialogResult.Ok, true, null, buttonColor: ButtonColor.Red);
                    return;
                }

                var missing = missingResources.MissingResources;
                var hasEnoughResources = missing == null || missing.Cash <= 0;

                if (!hasEnoughResources)
                {
                    // The purchase popup learns from the helper whether an upgrade can follow the
                    // purchase.
                    AppViewModel.Popups.Open(PopupType.PurchaseAllianceCashPopup,
                                             new PurchaseAllianceCashPopupContext.State
                                             {
                                                 CanUpgrade=AllianceCityHelper.GetIfCanUpgrade(user)
                                             });
                    return;
                }

                // Reached only when every requirement and the cash are in place. The form
                // refreshes once the command finishes.
                var cmd = new UpgradeCityCmd();
                cmd.IfFinished(MarkAsDirtyAndResubscribe)
                   .Execute();
            }
        }

        public void OnBoostClick()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) ||
                    CheckOnTrial(user))
                    return;

                // During an upgrade, UpgradeFinishTime is taken to have a value. The price and
                // deadline for the confirmation come from that finish time.
                if (user.Alliance.City.IsAllianceCityUpgrading)
                {
                    var time = user.Alliance.City.UpgradeFinishTime.Value;
                    var price = user.Shop.GetInstantAllianceCityPrice(time);
                    var state = new MiniBankPurchaseConfirmationContext.State(price, ExecuteBoost,
                                                                              deadLine: time);
                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, state);
                    return;
                }
            }

            // Without a running upgrade there is nothing to boost, so the form is simply
            // refreshed. A failed guard check returns earlier and skips this.
            MarkAsDirtyAndResubscribe();
        }

        public void OnSendTroops()
        {
            long locationId;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Alliance.City.Id == null)
                {
                    Log.Error("LocationId is null");
                    return;
                }
                // The city's Id is negated to form the location id passed to Send. The user read
                // closes before troops are sent.
                locationId = -user.Alliance.City.Id.Value;
            }
            LocationsHelper.Send(locationId, TroopsHelpers.TroopsFilterCategories.ThisUserAll,
                                 TroopsOrderId.Reinforcement);
        }

        public void OnMoveCity()
        {
            // Opens the map in the Replace city state.
            AppViewModel<MainSceneManager>.Impl.OpenMap(BaseGlobalMapContext.AllianceCityStates.Replace);
        }

        protected void OnButtonInfoClick()
        {
            ShowDescriptionUpgradeWarning.Set(!ShowDescriptionUpgradeWarning);
        }

        protected void OnCityLockClick()
        {
            ShowCityLockDescription.Set(!ShowCityLockDescription);
        }

        protected void OnCityImageClick()
        {
            // On Yes, the map opens at the position cached by the last Refresh and the form
            // closes. Any other result does nothing.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-allianceCityAvatarPrefab-goToMapAlert"),
                                                DialogResult.Yes|DialogResult.No, true, result =>
                                                {
                                                    if (result != DialogResult.Yes)
                                                        return;
                                                    AppViewModel<MainSceneManager>.Impl.OpenMap(_cityMapPos);
                                                    AppViewModel.Forms.Close();
                                                }, buttonColor: ButtonColor.Red);
        }
        #endregion
    }
}
