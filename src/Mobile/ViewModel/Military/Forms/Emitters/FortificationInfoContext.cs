/*
 * Drives the form for one fortification of an alliance tower location. It fills bound properties
 * with the fortification's level, defence bonus, resource-sending progress, per-sending cost,
 * boost cost and unmet requirements for the next level. Subscribe listens for normalized ticks
 * only while an upgrade is running. Refresh rebuilds everything, while RefreshProgress updates
 * only the timer and boost fields on each tick and resubscribes when the running state flips. The
 * public On* handlers run checks that show message boxes, then send a
 * ContributeFortificationResourcesCmd, often behind a purchase popup, and mark the form dirty
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Military.Forms.Emitters
{
    public class FortificationInfoContext : FormContext<FortificationInfoContext.State>
    {
        /// <summary>
        /// Set in Subscribe to whether normalized ticks were enabled. RefreshProgress compares it
        /// with the current remaining time to detect when the subscription no longer matches the
        /// upgrade state.
        /// </summary>
        private bool _onNormilize;

#pragma warning disable 169, 414
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
#pragma warning restore 169, 414

        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty CurrentLevel = new IntProperty();
        public readonly IntProperty MaxLevel = new IntProperty();
        public readonly BoolProperty IsMaxLevel = new BoolProperty();
        public readonly IntProperty CurrentDefBonus = new IntProperty();
        public readonly IntProperty NextDefBonus = new IntProperty();
        /// <summary>
        /// Sendings already made toward the next level, as counted by user.Locations for this
        /// location and type.
        /// </summary>
        public readonly IntProperty CurrentResourcesSendings = new IntProperty();
        public readonly IntProperty MaxResourcesSendings = new IntProperty();
        public readonly BoolProperty FullResources = new BoolProperty();
        public readonly BoolProperty ShowUpgradeBlock = new BoolProperty();
        public readonly BoolProperty CanUpgrade = new BoolProperty();
        /// <summary>
        /// Cost of one sending, which is the next level's price divided by the configured sendings
        /// count. It is null at max level.
        /// </summary>
        public readonly ResourcesContext UpgradeCost = new ResourcesContext();
        public readonly StringProperty UpgradeTime = new StringProperty();

        /// <summary>
        /// Boost price for the whole next level. It is null at max level.
        /// </summary>
        public readonly ResourcesContext FullUpgradeCost = new ResourcesContext();
        /// <summary>
        /// Gold part of the boost price. RefreshProgress sets it, and it is 0 when there is no
        /// fortification record or the fortification is at max level.
        /// </summary>
        public readonly LongProperty BoostCost = new LongProperty();
        public readonly BoolProperty HasBoostItems = new BoolProperty();

        public readonly BoolProperty InProgress = new BoolProperty();
        /// <summary>
        /// Upgrade progress value from the locations model. It is 0 when no upgrade is running.
        /// </summary>
        public readonly FloatProperty StartValue = new FloatProperty();
        /// <summary>
        /// Remaining upgrade time in seconds. It is 0 when idle.
        /// </summary>
        public readonly FloatProperty LeftTime = new FloatProperty();
        public readonly StringProperty UpgradeProgressTime = new StringProperty();

        public readonly ContextList<FortificationRequirementItemContext> Requirements = new ContextList<FortificationRequirementItemContext>();

        /// <summary>
        /// Picks the localization key for the title from the fortification type. A type outside the
        /// four known ones falls through to an empty key.
        /// </summary>
        protected override void OnEnabled()
        {
            string title;

            switch (CurrentState.FortificationTypeId)
            {
                case TowerFortificationTypeId.Infantry:
                    {
                        title = "forms-fortificationInfo-infantry";
                        break;
                    }
                case TowerFortificationTypeId.Artillery:
                    {
                        title = "forms-fortificationInfo-artillery";
                        break;
                    }
                case TowerFortificationTypeId.Armoured:
                    {
                        title = "forms-fortificationInfo-armoured";
                        break;
                    }
                case TowerFortificationTypeId.Aerospace:
                    {
                        title = "forms-fortificationInfo-aerospace";
                        break;
                    }
                default:
                    {
                        title = string.Empty;
                        break;
                    }
            }

            TitleText.SetLocalizedValue(title);
        }

        /// <summary>
        /// Locations and black market changes always trigger a refresh. Normalized ticks are added
        /// only while this fortification is upgrading, so the countdown updates without ticking
        /// when idle.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            _onNormilize = IsInProgress(user);

            if (_onNormilize)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        /// <summary>
        /// A null location reference is logged, the displayed values are reset, and the method
        /// returns before any lookup could dereference the location.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            if (CurrentState.LocationRef.IsNull)
            {
                Log.Error("LocationRef is null");
                ClearAllValues();
                return;
            }


            var staticTowerData = StaticData.Current.TowerData;
            var fortification = GetFortification(user);
            int currentLevel;
            bool isMaxLevel;
            TowerFortificationLevelInfo currentLevelInfo;
            // The number of sendings that together pay for one level. It comes from feature
            // settings, not from static tower data.
            int maxResourcesSendings = Assets.Core.Model.AppModel.Settings.Features.Towers.FortificationUpdateSendingsCount;

            // No fortification record is treated as level 0 and not yet maxed, so the next level
            // looked up below is 1.
            if (fortification == null)
            {
                currentLevel = 0;
                isMaxLevel = false;
                currentLevelInfo = null;
            }
            else
            {
                currentLevel = fortification.Level;
                isMaxLevel = fortification.IsMaxLevel();
                // Level 0 has no level info, so the current defence bonus shows 0.
                currentLevelInfo = currentLevel == 0 ? null :
                    staticTowerData.GetFortificationLevelInfo(CurrentState.FortificationTypeId, currentLevel);
            }

            var nextLevelInfo = !isMaxLevel ?
                staticTowerData.GetFortificationLevelInfo(CurrentState.FortificationTypeId, currentLevel + 1) : null;

            // Works on a clone of the next level's price, so the scaling below applies only to
            // this per-sending copy.
            var singleSendingCost = !isMaxLevel ? nextLevelInfo.Price.Clone() : null;

            if (singleSendingCost != null)
            {
                // For example, with 4 sendings and a next-level price of 1000 in one resource,
                // each sending is scaled by 0.25, giving 250.
                singleSendingCost.Scale(1.0 / maxResourcesSendings);    
            }

            var currentResourcesSendings = user.Locations.GetFortificationResourcesSendings(CurrentState.LocationRef.Get(user), CurrentState.FortificationTypeId);

            Resources fortificationBoostPrice;

            if (isMaxLevel)
            {
                fortificationBoostPrice = null;
            }
            else
            {
                // A built fortification is priced from its record. A missing one is priced by type
                // id alone.
                fortificationBoostPrice = fortification != null
                    ? user.Shop.GetTowerFortificationBoostPrice(fortification)
                    : user.Shop.GetTowerFortificationBoostPrice(CurrentState.FortificationTypeId);
            }

            var leftTime = GetLeftTime(user);

            TypeId.Set((int)CurrentState.FortificationTypeId);
            CurrentLevel.Set(currentLevel);
            // The level count for this type is the length of its level-info array, indexed by the
            // type id cast to int.
            MaxLevel.Set(staticTowerData.FortificationLevelInfos[(int)CurrentState.FortificationTypeId].Length);
            IsMaxLevel.Set(isMaxLevel);
            // Shows the first group's positive bonus. If no group has one, FirstOrDefault yields a
            // default pair and the value is 0.
            CurrentDefBonus.Set(currentLevelInfo != null ? currentLevelInfo.DefenceTroopsBonusByGroupId.FirstOrDefault(pair => pair.Value > 0).Value : 0);
            NextDefBonus.Set(nextLevelInfo != null ? nextLevelInfo.DefenceTroopsBonusByGroupId.FirstOrDefault(pair => pair.Value > 0).Value : 0);
            CurrentResourcesSendings.Set(currentResourcesSendings);
            MaxResourcesSendings.Set(maxResourcesSendings);
            // Upgrading is unlocked only when the sendings count equals the configured count
            // exactly.
            FullResources.Set(currentResourcesSendings == maxResourcesSendings);
            StartValue.Set(GetProgress(user));
            LeftTime.Set((float)leftTime.TotalSeconds);
            UpgradeTime.Set(nextLevelInfo == null ? string.Empty : FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(nextLevelInfo.ConstructionSeconds), DateFormatModes.ThreeValues));
            UpgradeCost.Set(singleSendingCost);
            FullUpgradeCost.Set(fortificationBoostPrice);
            ShowUpgradeBlock.Set(IfCanSendResources(user));
            // IfCanUpgrade reads FullResources.Value, so it must run after FullResources is set
            // above.
            CanUpgrade.Set(IfCanUpgrade(user));
            HasBoostItems.Set(BlackMarketItemsProvider.GetTowerBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly).Any());

            // Runs last, so the timer fields and a possible resubscribe reflect the values just
            // set.
            RefreshProgress(user);
            SetRequirements(user);
        }

        /// <summary>
        /// Builds one item per unmet requirement of the next level: one for the tower level and one
        /// for each fortification whose level is below the one required. For example, if the next
        /// level needs tower level 5 and the tower is at 3, one tower item is added. A maxed
        /// fortification clears the list.
        /// </summary>
        private void SetRequirements(UserReadGuard user)
        {
            var requirements = new List<FortificationRequirementItemContext.State>();
            var location = CurrentState.LocationRef.Get(user);
            var fortification = user.Locations.GetFortification(location, CurrentState.FortificationTypeId);

            if (fortification != null && fortification.IsMaxLevel())
            {
                Requirements.Clear();
                return;
            }

            var currentTowerLevel = location.GameData.TowerData.Level;
            // With no record the next level is 1. Otherwise it is the current level plus 1.
            var levelInfo = StaticData.Current.TowerData.GetFortificationLevelInfo(CurrentState.FortificationTypeId, (fortification == null ? 1 : fortification.Level + 1));

            if (levelInfo.RequiredTowerLevel > currentTowerLevel)
            {
                requirements.Add(new FortificationRequirementItemContext.State(CurrentState.LocationRef, levelInfo.RequiredTowerLevel));
            }

            if (levelInfo.RequiredLevelFortifications != null)
            {
                foreach (var pair in levelInfo.RequiredLevelFortifications)
                {
                    var fortificationId = (TowerFortificationTypeId)pair.Key;
                    var requiredFortification = user.Locations.GetFortification(location, fortificationId);

                    // A required fortification that has no record counts as level 0, so any
                    // positive requirement on it is listed.
                    var currentLevel = requiredFortification != null ? requiredFortification.Level : 0;
                    int requiredLevel = pair.Value;
                    
                    if (requiredLevel > currentLevel)
                    {
                        requirements.Add(new FortificationRequirementItemContext.State(CurrentState.LocationRef, fortificationId, requiredLevel));   
                    }
                }
            }

            Requirements.Set(requirements);
        }

        /// <summary>
        /// Returns null, with a logged error, when the location reference is null or the location
        /// has no tower data. Otherwise it returns the first fortification of the state's type, or
        /// null if none exists yet.
        /// </summary>
        protected TowerFortification GetFortification(UserReadGuard user)
        {
            if (CurrentState.LocationRef.IsNull)
            {
                Log.Error("Location is null");
                return null;
            }

            var location = CurrentState.LocationRef.Get(user);
            var towerData = location.GameData.TowerData;

            if (towerData == null)
            {
                Log.Error("TowerData is null");
                return null;
            }    

            return towerData.FortificationData.Fortifications
                .FirstOrDefault(fortification => fortification.TypeId == CurrentState.FortificationTypeId);
        }

        /// <summary>
        /// On each normalized tick only the countdown, in-progress flag and boost cost are
        /// refreshed, not the whole form.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            RefreshProgress(user);
        }

        /// <summary>
        /// Resets the numeric, text and cost fields. TypeId, BoostCost, ShowUpgradeBlock,
        /// CanUpgrade, HasBoostItems and Requirements keep their previous values.
        /// </summary>
        private void ClearAllValues()
        {
            CurrentLevel.Set(0);
            MaxLevel.Set(0);
            IsMaxLevel.Set(false);
            CurrentDefBonus.Set(0);
            NextDefBonus.Set(0);
            CurrentResourcesSendings.Set(0);
            MaxResourcesSendings.Set(0);
            FullResources.Set(false);
            UpgradeTime.Set(string.Empty);
            UpgradeCost.Set(null);
            FullUpgradeCost.Set(null);
            StartValue.Set(0);
            LeftTime.Set(0);
            InProgress.Set(false);
            UpgradeProgressTime.Set(string.Empty);
        }

        private void RefreshProgress(UserReadGuard user)
        {
            var leftTime = GetLeftTime(user);
            // An empty text is shown once no time is left.
            UpgradeProgressTime.Set(leftTime.TotalSeconds > 0 ?
                FormatHelper.GetDateTimeString(leftTime, DateFormatModes.Full) : string.Empty);
             
            InProgress.Set(IsInProgress(user));

            if (CurrentState.LocationRef.IsNull)
            {
                // Without a location the form navigates back instead of updating the boost cost.
                AppViewModel.Forms.OpenPrevious();
                return;
            }
            else
            {
                var fortification = GetFortification(user);
                BoostCost.Set((fortification != null && !fortification.IsMaxLevel()) ? (long)user.Shop.GetTowerFortificationBoostPrice(GetFortification(user)).GoldMoney : 0);    
            }

            // Resubscribes when "time remains" and "ticks enabled" disagree. For example, when an
            // upgrade finishes, time is 0 while the flag is true, so Subscribe runs again and
            // drops ticks. When an upgrade starts, time is above 0 while the flag is false, so
            // ticks are added.
            if (MathHelper.IsGreaterThanZero(leftTime.TotalSeconds) ^ _onNormilize)
            {
                MarkAsDirtyAndResubscribe();
            }
        }

        /// <summary>
        /// Returns 0 when there is no fortification record or no upgrade is running for it.
        /// </summary>
        private float GetProgress(UserReadGuard user)
        {
            var fortification = GetFortification(user);
            if (fortification == null)
            {
                return 0;
            }

            return user.Locations.IsForticationInProgress(fortification) ?
                (float)user.Locations.GetFortificationUpgradeProgress(fortification) : 0;
        }

        /// <summary>
        /// Returns TimeSpan.Zero in the same two cases.
        /// </summary>
        private TimeSpan GetLeftTime(UserReadGuard user)
        {
            var fortification = GetFortification(user);

            if (fortification == null)
            {
                return TimeSpan.Zero;
            }

            return user.Locations.IsForticationInProgress(fortification) ? user.Locations.GetFortificationUpgradeLeftTime(fortification) : TimeSpan.Zero;
        }

        /// <summary>
        /// False for a null location reference or a missing record. Subscribe calls this before
        /// Refresh has checked the reference.
        /// </summary>
        protected bool IsInProgress(UserReadGuard user)
        {
            if (CurrentState.LocationRef.IsNull)
            {
                return false;
            }

            var fortification = GetFortification(user);

            if (fortification == null)
            {
                return false;
            }

            return user.Locations.IsForticationInProgress(fortification);
        }

        /// <summary>
        /// Requires alliance membership, a rank and non-trial status. Leader and Deputy always
        /// qualify, and any other rank qualifies only if it holds the Antigen permission.
        /// </summary>
        private bool IfHasPermissions(UserReadGuard user)
        {
            return user.Alliance.UserInAlliance && user.Alliance.UserRankId != null &&
                    (!user.Alliance.UserIsTrial &&
                     (user.Alliance.UserRankId == AllianceMemberRankId.Leader ||
                      user.Alliance.UserRankId == AllianceMemberRankId.Deputy ||
                      user.Alliance.Permissions.HasPermission(user.Alliance.UserRankId.Value,
                          AlliancePermissionType.Antigen)));


        }

        /// <summary>
        /// Starting the upgrade needs all sendings delivered plus the alliance permission.
        /// </summary>
        private bool IfCanUpgrade(UserReadGuard user)
        {
            return FullResources.Value && IfHasPermissions(user);
        }

        /// <summary>
        /// The send-resources block is shown to any non-trial alliance member, without the rank
        /// check.
        /// </summary>
        private bool IfCanSendResources(UserReadGuard user)
        {
            return user.Alliance.UserInAlliance && !user.Alliance.UserIsTrial;
        }

        /// <summary>
        /// Returns true when the tower itself is not upgrading. Otherwise it shows a red message
        /// box and returns false.
        /// </summary>
        private bool CheckTowerInProgress(UserReadGuard user)
        {
            var location = CurrentState.LocationRef.Get(user);
            var towerInProgress = user.Locations.IsTowerInProgress(location);

            if (!towerInProgress)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-emitterFortification-emitterIsUpgrading"),
                buttons: DialogResult.Ok,
                buttonColor: ButtonColor.Red);

            return false;
        }

        /// <summary>
        /// Returns true when no fortification at this location is upgrading. Otherwise it shows a
        /// message and blocks the action.
        /// </summary>
        private bool CheckAnotherForticationsInProgress(UserReadGuard user)
        {
            var location = CurrentState.LocationRef.Get(user);
            var anotherForticationInProgress = user.Locations.IsAnyFortificationInProgress(location);

            if (!anotherForticationInProgress)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-emitterFortification-anotherFortificationIsUpgrading"),
                buttons: DialogResult.Ok,
                buttonColor: ButtonColor.Red);

            return false;
        }

        /// <summary>
        /// Blocks sending once today's tower update count reaches the alliance limit. Players below
        /// level 50 get a message that also receives 50 as an argument.
        /// </summary>
        private bool CheckResourcesSendingsDayLimit(UserReadGuard user)
        {
            var currentLimit = user.Alliance.GetTowerUpdateLimit();
            if (user.Alliance.TowerUpdatesToday >= currentLimit)
            {
                bool isLowLevel = user.Experience.Level < 50;
                AppViewModel.Dialogs.OpenMessageBox(isLowLevel ? Localizer.Instance.Localize("popups-emitter-lowLevelDayLimit", currentLimit, 50) : Localizer.Instance.Localize("popups-emitter-highLevelDayLimit", currentLimit),
                    buttons: DialogResult.Ok,
                    buttonColor: ButtonColor.Red);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the location id out inside a short read scope, so the user guard is released
        /// before the command runs.
        /// </summary>
        private void ExecuteBoostCmd()
        {
            long locationId;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                locationId = CurrentState.LocationRef.Get(user).Id;
            }

            // BoostCost goes in the first of the seven Resources amounts. When the command
            // finishes, the form is marked dirty to refresh.
            var cmd = new ContributeFortificationResourcesCmd(locationId, new Resources(BoostCost.Value, 0, 0, 0, 0, 0, 0), CurrentState.FortificationTypeId, false);
            cmd.BlockUi().IfFinished(MarkAsDirty).Execute();
        }

        /// <summary>
        /// Only builds the command. It runs when the purchase confirmation popup invokes the
        /// wrapped Execute, and the form is marked dirty if the result is OK.
        /// </summary>
        private void ExecuteSendResources()
        {
            Location location;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                location = CurrentState.LocationRef.Get(user);
            }

            var cmd = new ContributeFortificationResourcesCmd(location.Id, UpgradeCost.Resources, CurrentState.FortificationTypeId, false);
            Action command = cmd.BlockUi().IfOk(cm => MarkAsDirty()).Execute;
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                new MiniBankPurchaseConfirmationContext.State(UpgradeCost.Resources, command, Localizer.Instance.Localize("popup-purchaseConformation-fortificationUpgradeDescription"),
                    Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm")));
        }

        /// <summary>
        /// Runs the day-limit check first and the in-progress check second. Because of
        /// short-circuiting, at most one message box appears.
        /// </summary>
        public void OnSendResources()
        {
            if (CurrentState.LocationRef.IsNull)
            {
                return;
            }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!CheckResourcesSendingsDayLimit(user) ||
                    !CheckAnotherForticationsInProgress(user))
                {
                    return;
                }
            }

            var executeHandler = (Action)ExecuteSendResources;
            // If a missing-resources popup opens, sending waits for its OK callback. Otherwise
            // ValidatePurchase gets the same ExecuteSendResources callback.
            var bankPopupOpened = MiniBankHelper.TryOpenMissingResourcesPopup(UpgradeCost.Resources, 
                                                                              onOkCallback: executeHandler);

            if (!bankPopupOpened)
            {
                MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = UpgradeCost.Resources,
                    OnOkCallback = ExecuteSendResources,
                });
            }
        }

        /// <summary>
        /// After checking that neither the tower nor any fortification is upgrading, sends empty
        /// Resources with the final flag set to true.
        /// </summary>
        public void OnStartUpgrade()
        {
            if (CurrentState.LocationRef.IsNull)
            {
                return;
            }

            Location location;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!CheckTowerInProgress(user) ||
                    !CheckAnotherForticationsInProgress(user))
                {
                    return;
                }

                location = CurrentState.LocationRef.Get(user);
            }

            var cmd = new ContributeFortificationResourcesCmd(location.Id, new Resources(), CurrentState.FortificationTypeId, true);
            cmd.BlockUi().IfOk(cm => MarkAsDirty()).Execute();
        }

        /// <summary>
        /// Recomputes the boost price inside a read scope rather than reading FullUpgradeCost. The
        /// command runs only after the player confirms the purchase popup.
        /// </summary>
        public void OnSendGoldMoney()
        {
            if (CurrentState.LocationRef.IsNull)
            {
                return;
            }

            long locationId;
            Resources fortificationBoostPrice;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var fortification = GetFortification(user);
                locationId = CurrentState.LocationRef.Get(user).Id;
                fortificationBoostPrice = fortification != null 
                    ? user.Shop.GetTowerFortificationBoostPrice(fortification)
                    : user.Shop.GetTowerFortificationBoostPrice(CurrentState.FortificationTypeId);
            }

            var cmd = new ContributeFortificationResourcesCmd(locationId, fortificationBoostPrice, CurrentState.FortificationTypeId, true);
            Action command = cmd.BlockUi().IfOk(cm => MarkAsDirty()).Execute;
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                new MiniBankPurchaseConfirmationContext.State(fortificationBoostPrice, command));
        }

        /// <summary>
        /// Players who own tower boost items get the boost form for this fortification. Otherwise
        /// ValidatePurchase is asked to pay BoostCost and then run ExecuteBoostCmd.
        /// </summary>
        public void OnBoostClick()
        {
            if (HasBoostItems)
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(CurrentState.LocationRef, CurrentState.FortificationTypeId));
            }
            else
            {
                MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = new Resources(BoostCost.Value, 0, 0, 0, 0, 0, 0),
                    OnOkCallback = ExecuteBoostCmd
                });   
            }        
        }

        /// <summary>
        /// Navigation input. The location reference and fortification type key every lookup and
        /// command in this form.
        /// </summary>
        public class State
        {
            public UserRef<Location> LocationRef;
            public TowerFortificationTypeId FortificationTypeId;
        }
    }
}
