/*
 * View model for one alliance city technology, identified by the type id passed to Set. Refresh
 * combines the static type with the user's city state to work out the shown level, the bonus
 * values, the upgrade cost and the lock state; it then calls SetDynamicData for the development
 * time text and ResetProgress for the boost and progress values. While this technology is being
 * researched, Subscribe also enables normalized refreshes, so the time text keeps updating.
 * ResetProgress resubscribes whenever that subscription no longer matches the in-progress state.
 * OnUpgrade and OnBoostClick run alert and popup checks before issuing commands, and each command
 * resubscribes when it finishes.
 */
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityTechnologyItemContext : RefreshableContext, ISettableContext<int>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private int _techId;
        /// <summary>
        /// Records whether the current subscription enabled normalized refreshes; ResetProgress
        /// compares it with the live in-progress state to decide whether to resubscribe.
        /// </summary>
        private bool _isWorkingOnNormalize;

        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty DevelopedLevel = new IntProperty();
        public readonly IntProperty TechTypeId = new IntProperty();
        public readonly IntProperty BonusValue = new IntProperty();
        public readonly IntProperty DevelopedBonusValue = new IntProperty();
        public readonly IntProperty NextBonusValue = new IntProperty();
        public readonly BoolProperty IsCroppedBonus = new BoolProperty();
        public readonly BoolProperty LockUpgrade = new BoolProperty();
        public readonly IntProperty UpgradeCost = new IntProperty();
        public readonly FloatProperty LeftTime = new FloatProperty();
        public readonly FloatProperty StartValue = new FloatProperty();
        public readonly StringProperty DevelopTime = new StringProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly BoolProperty HasPermissions = new BoolProperty();
        public readonly BoolProperty HasRequiredTechnologies = new BoolProperty();


        /// <summary>
        /// Must run before Subscribe and Refresh, because every lookup in this class filters by
        /// _techId.
        /// </summary>
        public void Set(int techId)
        {
            _techId = techId;
            TechTypeId.Set(_techId);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Cleared on each subscription so the flag describes only the subscription now being
            // built.
            _isWorkingOnNormalize = false;

            Subscriber.Enable(user.Alliance.City.OnChanged);
            Subscriber.Enable(user.Alliance.City.Technology.OnChanged);

            // Normalized updates are wanted only while a technology of this type is among those
            // being researched.
            if (user.Alliance.City.Technology.ResearchingTechnologies.Any(technology => technology.TypeId == _techId))
            {
                _isWorkingOnNormalize = true;
                Subscriber.EnableOnNormalized(user);
            }
        }

        /// <summary>
        /// Normalized ticks recompute only the development time text; costs, bonuses and progress
        /// wait for a full Refresh.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetDynamicData(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var techType = GetTechType();
            var tech = GetTech(user);
            // Refresh gives up only when both the city entry and the static type are missing; a
            // type with no city entry yet is treated as level 0.
            if (tech == null && techType == null)
            {
                ResetData(user);
                Log.Error($"{nameof(tech)} isn't found");
                return;
            }

            var city = user.Alliance.City;

            var techLvl = tech?.Level ?? 0;
            // Example: technology level 5 in a level 3 city gives showedLevel 3 and cropped true;
            // the level 5 bonus then goes to DevelopedBonusValue.
            var showedLevel = Mathf.Min(techLvl, city.Level);
            var cropped = techLvl > city.Level;
            var isLast = techLvl == techType.LevelInfos?.Count;
            // GetLevelInfo(techLvl - 1) is the entry for the current level, while
            // GetLevelInfo(techLvl) further down is the next level's entry; a null result stops
            // Refresh before any property is set.
            var levelInfo = techType.GetLevelInfo(techLvl - 1);
            if (levelInfo == null)
                return;

            Name.Set(techType.Name);
            Level.Set(showedLevel);

            DevelopedLevel.Set(techLvl);
            BonusValue.Set((int) Helpers.AllianceCityHelper.GetBonusValue(techType, showedLevel));
            // Nonzero only when the developed level is cropped by the city level.
            DevelopedBonusValue.Set(!cropped ? 0 : (int) Helpers.AllianceCityHelper.GetBonusValue(techType, techLvl));
            // At the last level there is no next bonus, so 0 is shown.
            NextBonusValue.Set(!isLast ? (int) Helpers.AllianceCityHelper.GetBonusValue(techType, techLvl + 1) : 0);
            IsCroppedBonus.Set(cropped);
            // True when some requirement of the current level's entry is unmet and not being
            // researched; see CheckIfRequiredAndNotInProgress.
            HasRequiredTechnologies.Set(levelInfo.RequiredCityTechnologies != null && levelInfo.RequiredCityTechnologies.Any(rt => CheckIfRequiredAndNotInProgress(user, rt)));

            var hasPermissions = AllianceCityHelper.GetIfCanUpgrade(user);
            HasPermissions.Set(hasPermissions);

            // At the last level no cost is shown. With permissions, the full next-level price is
            // shown and upgrading stays unlocked.
            if (isLast)
            {
                UpgradeCost.Set(0);
                LockUpgrade.Set(false);
            }
            else if (hasPermissions)
            {
                UpgradeCost.Set(techType.GetLevelInfo(techLvl).AllianceTechPointsPrice);
                LockUpgrade.Set(false);
            }
            else
            {
                // Without permissions, the missing points are shown instead: price 100 with 30
                // points shows 70 and stays unlocked; with 120 points the difference is -20, so
                // the full 100 is shown and LockUpgrade becomes true.
                var resourceCost = techType.GetLevelInfo(techLvl).AllianceTechPointsPrice;
                var cost = resourceCost - (int) city.Resources.TechPoints;
                UpgradeCost.Set(cost <= 0 ? resourceCost : cost);
                LockUpgrade.Set(cost <= 0);
            }

            // Development time and progress are refreshed last, after the static values are in
            // place.
            SetDynamicData(user);

            ResetProgress(user);
        }

        /// <summary>
        /// Clears the displayed text and numbers when the technology cannot be resolved, then
        /// clears the progress values through ResetProgress.
        /// </summary>
        private void ResetData(UserReadGuard user)
        {
            Name.Set(string.Empty);
            Level.Set(0);
            DevelopTime.Set(string.Empty);
            BonusValue.Set(0);
            DevelopedBonusValue.Set(0);
            NextBonusValue.Set(0);
            IsCroppedBonus.Set(false);
            HasPermissions.Set(false);
            UpgradeCost.Set(0);

            ResetProgress(user);
        }

        /// <summary>
        /// Shows the remaining time while research runs and a remaining time is known; otherwise
        /// shows the construction time of the next level, or zero if there is no entry for that
        /// level.
        /// </summary>
        private void SetDynamicData(UserReadGuard user)
        {
            var techType = GetTechType();
            var tech = GetTech(user);
            if (tech == null && techType == null)
            {
                Log.Error($"{nameof(tech)} isn't found");
                DevelopTime.Set(string.Empty);
                return;
            }

            if (tech != null && tech.InProgress && tech.ConstructionObjInfo.LeftTime != null)
            {
                DevelopTime.Set(FormatHelper.GetDateTimeString(tech.ConstructionObjInfo.LeftTime.Value));
                return;
            }

            var nextLevel = tech?.Level ?? 0;
            // Level n is passed as the index here, so this is the entry for level n + 1, the level
            // an upgrade would reach.
            var levelInfo = techType.GetLevelInfo(nextLevel);
            var timeSpan = levelInfo != null ? System.TimeSpan.FromSeconds(levelInfo.ConstructionSeconds) : System.TimeSpan.Zero;
            DevelopTime.Set(FormatHelper.GetDateTimeString(timeSpan));
        }

        /// <summary>
        /// Publishes progress, time left and boost price, and resubscribes whenever the in-progress
        /// state disagrees with _isWorkingOnNormalize.
        /// </summary>
        private void ResetProgress(UserReadGuard user)
        {
            var tech = GetTech(user);
            var isInProgress = tech != null && tech.ConstructionObjInfo.IsInProgress;
            if (isInProgress)
            {
                var cost = user.Shop.GetInstantAllianceTechPrice(tech);

                // Progress is converted from a percentage to a fraction: 40 becomes 0.4.
                StartValue.Set(tech.ConstructionObjInfo.Progress.Value / 100f);
                LeftTime.Set((float) tech.ConstructionObjInfo.LeftTime.Value.TotalSeconds);
                // A null instant price is shown as 0 gold.
                BoostCost.Set(cost == null ? 0 : (int) cost.GoldMoney);

                // Research has started while normalized updates are off, so resubscribing lets
                // Subscribe turn them on.
                if (!_isWorkingOnNormalize)
                    MarkAsDirtyAndResubscribe();
            }
            else
            {
                StartValue.Set(0);
                LeftTime.Set(0);
                BoostCost.Set(0);

                // Research has ended while normalized updates are on, so resubscribing drops them.
                if (_isWorkingOnNormalize)
                    MarkAsDirtyAndResubscribe();
            }
        }

        private AllianceCityTechnology GetTech(UserReadGuard user)
        {
            // Returns null when the city has no entry for this type yet.
            return user.Alliance.City.Technology.Technologies.FirstOrDefault(technology => technology.TypeId == _techId);
        }

        private AllianceCityTechnologyType GetTechType()
        {
            return StaticData.Current.AllianceCityData.GetTechnologyType(_techId);
        }

        private void ExecuteBuyBoost()
        {
            var cmd = new BoostTechnologyUpgradeCmd(_techId);
            // Resubscribing once the command finishes makes the next Refresh reflect the new
            // state.
            cmd.IfFinished(MarkAsDirtyAndResubscribe).Execute();
        }

        private void ExecuteUpgrade()
        {
            var cmd = new UpgradeTechnologyCmd(_techId);
            cmd.IfFinished(MarkAsDirtyAndResubscribe).Execute();
        }

        /// <summary>
        /// Returns true when the requirement blocks the upgrade. For a technology the city already
        /// has, that means its level is below the required level and it is not being researched.
        /// For any other type, it means the city reports the required level as not researchable.
        /// </summary>
        private bool CheckIfRequiredAndNotInProgress(UserReadGuard user, RequiredCityTechnology req)
        {
            var city = user.Alliance.City;

            foreach (var technology in city.Technology.Technologies)
                if (technology.TypeId == req.TypeId)
                    return technology.Level < req.Level && !technology.InProgress;

            var techType = StaticData.Current.AllianceCityData.GetTechnologyType(req.TypeId);
            var techLevel = req.Level;

            int currentLevel;

            var isResearchable = city.Technology.CheckIfTechnologyResearchable(techType, techLevel, out currentLevel) == TechnologyResearchableStates.Researchable;

            return !isResearchable;
        }

        /// <summary>
        /// Returns true after showing an alert if the user's alliance is being dissolved; callers
        /// then stop.
        /// </summary>
        private static bool CheckOnAllianceDissolution(UserReadGuard user)
        {
            if (!user.Alliance.HasAlliance || !user.Alliance.DeletionInProgress)
                return false;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("globalMap-allianceCity-dissolution-controlAlert"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);

            return true;
        }

        /// <summary>
        /// Returns true after showing an alert if the user is a trial member; callers then stop.
        /// </summary>
        private static bool CheckOnTrial(UserReadGuard user)
        {
            if (!user.Alliance.UserIsTrial)
                return false;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("alerts-allianceCity-userIsTrial"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);

            return true;
        }

        /// <summary>
        /// The price is read inside the user guard, and the guard is released before the purchase
        /// check. ExecuteBuyBoost runs only as the confirmation callback.
        /// </summary>
        public void OnBoostClick()
        {
            Assets.Core.Model.Gameplay.Common.Resources price;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) || CheckOnTrial(user))
                    return;

                var tech = GetTech(user);

                price = user.Shop.GetInstantAllianceTechPrice(tech);
            }

            var asyncParams = new MiniBankHelper.Params
            {
                Price = price,
                OnOkCallback = ExecuteBuyBoost
            };
            MiniBankHelper.ValidatePurchase(asyncParams);
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failing one opens its popup or dialog and
        /// stops: dissolution or trial, unresolved technology, missing next-level entry, blocking
        /// requirements, another research in progress (only with permissions), too few points, no
        /// permissions. Only if all pass is the upgrade command executed.
        /// </summary>
        public void OnUpgrade()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (CheckOnAllianceDissolution(user) || CheckOnTrial(user))
                    return;

                var tech = GetTech(user);
                var techType = GetTechType();

                if (tech == null && techType == null)
                {
                    Log.Error("City technology isn't found");
                    return;
                }

                var techLvl = tech?.Level ?? 0;
                var levelInfo = techType.GetLevelInfo(techLvl);
                if (levelInfo == null)
                    return;

                var hasPermissions = Helpers.AllianceCityHelper.GetIfCanUpgrade(user);
                // Requirements are read from the next level's entry here, and the popup asks about
                // level techLvl + 1.
                if (levelInfo.RequiredCityTechnologies != null && levelInfo.RequiredCityTechnologies.Any(rt => CheckIfRequiredAndNotInProgress(user, rt)))
                {
                    AppViewModel.Popups.Open(PopupType.AllianceCityRequiredTechnologiesPopup, new AllianceCityRequiredTechnologiesPopupContext.State
                    {
                        TechTypeId = _techId,
                        Level = techLvl + 1
                    });
                    return;
                }

                var city = user.Alliance.City;
                if (city.Technology.ResearchingTechnologies.Count > 0)
                {
                    // Without permissions, an ongoing research does not stop the flow; the point
                    // check runs next.
                    if (hasPermissions)
                    {
                        AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup, new ConstructionAvailabilityContext.State
                        {
                            AllianceCityTechnologyType = city.Technology.ResearchingTechnologies[0].Type
                        });
                        return;
                    }
                }

                // A shortfall in points opens the purchase popup before the permission check, so
                // users without permissions see it too.
                if (city.Resources.TechPoints < techType.GetLevelInfo(techLvl).AllianceTechPointsPrice)
                {
                    AppViewModel.Popups.Open(PopupType.PurchaseAllianceTechnologyPointsPopup, new PurchaseAllianceTechnologyPointsContext.State
                    {
                        TechId = _techId
                    });
                    return;
                }

                if (!hasPermissions)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-allianceCityInfo-enoughPoints"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                    return;
                }

                ExecuteUpgrade();
            }
        }
    }
}
