/*
 * Drives a form for one dragon ability, chosen by State.TypeId. It shows the ability's level, its
 * current and next bonus, its prerequisites, the research price, the progress of a running
 * research and the boost cost, and it handles research, boost and cancel clicks. Subscribe records
 * the level and the in-progress flag; Refresh rebuilds every field and then compares the live
 * ability against those records. It closes the form when the level has moved and resubscribes when
 * the progress flag has flipped. While research runs, normalized refreshes update only price,
 * progress and boost. Price lookups read the Level property, so SetCommonData must run before
 * them.
 */
using System;
using System.Linq;
using System.Reflection;

using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Dragon.Commands;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;

using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    public class DragonAbilityInfoContext
        : FormContext<DragonAbilityInfoContext.State>
    {
        /// <summary>
        /// Navigation argument for the form: TypeId selects the ability, and
        /// OpenPreviousAfterResearch decides how CloseForm leaves.
        /// </summary>
        public class State
        {
            public int TypeId;
            public bool OpenPreviousAfterResearch;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly IntProperty AbilityId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty MaxLevel = new IntProperty();
        public readonly StringProperty CommonDescription = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly IntProperty TreeNumber = new IntProperty();
        public readonly DragonBonusSelectionListItemContext CurrentBonus = new DragonBonusSelectionListItemContext();
        public readonly DragonBonusSelectionListItemContext NextBonus = new DragonBonusSelectionListItemContext();
        public readonly ContextList<DragonAbilityRequiredItemContext> RequiredObjects = new ContextList<DragonAbilityRequiredItemContext>();
        public readonly BoolProperty IsDeveloped = new BoolProperty();

        public readonly FloatProperty LeftTime = new FloatProperty();
        public readonly FloatProperty StartValue = new FloatProperty();
        public readonly BoolProperty ShowCancel = new BoolProperty(true);

        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly ResourcesContext ResourcesPrice = new ResourcesContext();
        public readonly DragonResourcesContext DragonResourcesPrice = new DragonResourcesContext();
        public readonly StringProperty ConstructionSeconds = new StringProperty();
        public readonly BoolProperty InProgress = new BoolProperty(false);
        public readonly StringProperty DevelopTime = new StringProperty();

        public readonly IntProperty BoostCost = new IntProperty();
        public readonly BoolProperty GoldMoneyBoost = new BoolProperty();

        /// <summary>
        /// Set while a free boost command runs, so repeated clicks in OnBoostClick start no second
        /// command until IfFinished clears the flag.
        /// </summary>
        private bool _isBoostCmdInProgress;
        /// <summary>
        /// Ability level captured in Subscribe, or 0 when the user has no such ability;
        /// SetAbilityInfo closes the form when the live level differs from it.
        /// </summary>
        private int _lastLevel;
        /// <summary>
        /// Whether Subscribe enabled normalized updates because research was running;
        /// ResubscribeIfNeed compares it with the live state.
        /// </summary>
        private bool _isOnNormalize;

        #region Context

        /// <summary>
        /// Runs on every subscription, so both baseline fields are reset before being read from the
        /// model; normalized updates are enabled only while research is running.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Dragon.OnChanged);

            _isOnNormalize = false;
            _lastLevel = 0;
            var ability = user.Dragon.GetAbility(CurrentState.TypeId);
            if (ability != null)
            {
                _lastLevel = ability.ConstructionInfo.Level;

                if (ability.ConstructionInfo.IsInProgress)
                {
                    _isOnNormalize = true;
                    Subscriber.EnableOnNormalized(user);
                }
            }
        }

        /// <summary>
        /// InProgress starts false each time the form is enabled, so the next SetProgress compares
        /// against a known value before deciding whether to call ResetProgress.
        /// </summary>
        protected override void OnEnabled()
        {
            InProgress.Set(false);
        }

        /// <summary>
        /// Periodic path during research: only price, progress and boost change, so the title,
        /// bonuses and prerequisites are not rebuilt.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetDynamicData(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Without static data no ability type can be looked up, so the form closes instead of
            // filling its fields.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                Log.Error("Cannot init TechInfo without StaticData");
                CloseForm();
                return;
            }
            if (CurrentState == null)
            {
                Log.Error("CurrentState is null");
                CloseForm();
                return;
            }

            SetAbilityInfo(user);
            // Runs after SetAbilityInfo, so a state change seen during this refresh switches the
            // subscriptions.
            ResubscribeIfNeed(user);
        }

        private void ResubscribeIfNeed(UserReadGuard user)
        {
            var ability = GetAbility(user);
            var inProgress = ability != null && ability.ConstructionInfo.IsInProgress;
            // The XOR is true only when the flag recorded in Subscribe disagrees with the live
            // state. For example, it was recorded as true and research has just finished, or
            // recorded as false and research has just started. Subscribe then runs again and picks
            // the matching subscriptions.
            if (_isOnNormalize ^ inProgress)
            {
                MarkAsDirtyAndResubscribe();
            }
        }

        #endregion

        private void Clear()
        {
            RequiredObjects.Clear();
        }

        private void SetAbilityInfo(UserReadGuard user)
        {
            // RequiredObjects is emptied here and refilled by SetRequiredObjects below.
            Clear();
            var ability = GetAbility(user);
            // A level that differs from the one seen at subscription means a research finished
            // while the form was open, so the form closes; the fields below are still filled in
            // this pass.
            if (ability != null && ability.ConstructionInfo.Level != _lastLevel)
            {
                CloseForm();
            }

            TitleText.SetLocalizedValue("forms-dragonAbilityInfo-abilityTitle", GetAbilityType().Name);
            SetCommonData(user);
            SetBonusData(user);
            SetRequiredObjects(user);
            SetDynamicData(user);

            // Quest progress is reported only while MailHelper finds no first scroll report for
            // the user.
            if (!MailHelper.ContainsFirstScrollReport(user))
            {
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);

            }
        }

        private void SetCommonData(UserReadGuard user)
        {
            var ability = user.Dragon.GetAbility(CurrentState.TypeId);
            var abilityType = GetAbilityType();

            Level.Set(ability == null ? 0 : ability.ConstructionInfo.Level);
            MaxLevel.Set(abilityType.LevelInfos.Count);
            // Developed only when the level equals the level-info count and no research is
            // running; with 5 level infos, level 5 counts and level 4 does not.
            IsDeveloped.Set(ability != null && ability.ConstructionInfo.Level == MaxLevel.Value && !ability.ConstructionInfo.IsInProgress);
            AbilityId.Set(CurrentState.TypeId);
            Description.Set(abilityType.Description);
            TreeNumber.Set((int)abilityType.TreeId);
        }

        private void SetBonusData(UserReadGuard user)
        {
            var ability = user.Dragon.GetAbility(CurrentState.TypeId);
            var abilityType = GetAbilityType();
            var level = ability == null ? 0 : ability.ConstructionInfo.Level;
            // At level 0 neither bonus context is set, so both keep whatever they last held.
            var any = level > 0;

            if (any)
            {
                CurrentBonus.Set(user,
                    level > 0
                        ? new DragonBonusSelectionListItemContext.SelectionState(0)
                        {
                            TypeId = CurrentState.TypeId,
                            LevelInfoByForce = level,
                        }
                        : new DragonBonusSelectionListItemContext.SelectionState(0));

                // The next bonus uses level + 1 while below the maximum. With 5 level infos, level
                // 3 shows bonuses 3 and 4, and level 5 gets a bare selection state in the next
                // slot.
                NextBonus.Set(user,
                    level < abilityType.LevelInfos.Count
                        ? new DragonBonusSelectionListItemContext.SelectionState(1)
                        {
                            TypeId = CurrentState.TypeId,
                            LevelInfoByForce = level + 1,
                        }
                        : new DragonBonusSelectionListItemContext.SelectionState(1));
            }
        }

        private void SetRequiredObjects(UserReadGuard user)
        {
            RequiredObjects.Set(user.Dragon.GetRequiredAbilities(CurrentState.TypeId));
        }
        
        private void SetDynamicData(UserReadGuard user)
        {
            SetPriceData(user);
            SetProgress(user);
            SetBoostData(user);

        }

        private void SetPriceData(UserReadGuard user)
        {
            var ability = user.Dragon.GetAbility(CurrentState.TypeId);
            var abilityType = GetAbilityType();
            
            // When HasRequired returns true the ability is unavailable, whatever isAble says.
            var isRequired = user.Dragon.HasRequired(CurrentState.TypeId);
            // isAble holds for an ability not yet owned, or for one below its top level with no
            // research running.
            var isAble = ability == null || (ability.ConstructionInfo.Level < ability.AbilityType.LevelInfos.Count && !ability.ConstructionInfo.IsInProgress);
            var available = isRequired ? false : isAble;

            var level = ability != null ? ability.ConstructionInfo.Level : 0;

            IsAvailable.Set(available);

            if(available)
            {
                // LevelInfos is indexed by the current level, so this entry prices the next step:
                // level 0 reads entry 0 and level 2 reads entry 2. The index stays in range
                // because available requires a level below the count.
                var levelInfo = abilityType.LevelInfos[level];

                var improveTime = user.Dragon.GetAbilityImprovementTime(levelInfo);
                ConstructionSeconds.Set(improveTime.GetDateTimeString(DateFormatModes.Short));

                // The missing amounts come from GetLevelInfo, which indexes by the Level property
                // written in SetCommonData, not by the local level.
                ResourcesPrice.Set(levelInfo.ImprovementPrice.Resources, missingResources: GetMissingResources(user));
                DragonResourcesPrice.Set(
                    levelInfo.ImprovementPrice.DragonResources,
                    missingResources: GetMissingDragonResources(user),
                    dragonPoints: (int)levelInfo.ImprovementPrice.DragonPoints,
                    missingDragonPoints: GetMissingDragonPoints(user));
            }
        }

        private void SetBoostData(UserReadGuard user)
        {
            var ability = user.Dragon.GetAbility(CurrentState.TypeId);

            // Outside research nothing is written here, so BoostCost and GoldMoneyBoost keep their
            // previous values.
            if (ability == null || !ability.ConstructionInfo.IsInProgress)
            {
                return;
            }

            var boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, CurrentState.TypeId);

            if (boostCost != null)
            {
                BoostCost.Set((int)boostCost.GoldMoney);
                // The gold boost is offered only for a positive gold price when BoostsHelper finds
                // no time boost items; otherwise a paid boost goes through the boost form in
                // OnBoostClick.
                GoldMoneyBoost.Set(boostCost.GoldMoney > 0 && !BoostsHelper.HasTimeBoostItems(user));
            }
            else
            {
                Log.Error("boostCost is null");
                BoostCost.Set(0);
                GoldMoneyBoost.Set(false);
            }
        }

        private void SetProgress(UserReadGuard user)
        {
            var ability = user.Dragon.GetAbility(CurrentState.TypeId);
            
            var inProgress = ability != null && ability.ConstructionInfo.IsInProgress;
            // ResetProgress runs only when InProgress.Set returns true, not on every refresh.
            if (InProgress.Set(inProgress))
            {
                ResetProgress(user);
            }

            ShowCancel.Set(user.Shop.GetCancelTimeLeftSeconds(ability).HasValue);

            // Remaining time is shown only when there is a start time and at least one second
            // left; with 0.4 s left the text is empty.
            if(ability != null && ability.ConstructionInfo.ConstructionStartTime.HasValue && ability.ConstructionInfo.LeftTime != null && ability.ConstructionInfo.LeftTime.Value.TotalSeconds >= 1)
            {
                DevelopTime.Set(ability.ConstructionInfo.LeftTime.Value.GetDateTimeString(DateFormatModes.Short));
            }
            else
            {
                DevelopTime.Set(string.Empty);
            }
        }

        private void ResetProgress(UserReadGuard user)
        {
            var ability = user.Dragon.GetAbility(CurrentState.TypeId);
            if(ability != null && ability.ConstructionInfo.LeftTime != null && ability.ConstructionInfo.Progress != null)
            {
                // Progress is a percentage scaled to 0..1, so 35 becomes 0.35; LeftTime receives
                // the remaining seconds as a float.
                StartValue.Set(ability.ConstructionInfo.Progress.Value / 100f);
                LeftTime.Set((float)ability.ConstructionInfo.LeftTime.Value.TotalSeconds);
            }
            else
            {
                StartValue.Set(0);
                LeftTime.Set(0);
            }
        }

        /// <summary>
        /// A form opened from a prerequisite row returns to the form that opened it; any other form
        /// is closed.
        /// </summary>
        private void CloseForm()
        {
            if (CurrentState.OpenPreviousAfterResearch)
            {
                AppViewModel.Forms.OpenPrevious();
            }
            else
            {
                AppViewModel.Forms.Close();
            }
        }

        /// <summary>
        /// Gate for OnBuyClick. It returns false when it opened a popup instead: first for missing
        /// resources, then when any of the dragon's abilities is already being researched.
        /// </summary>
        private bool CheckResearchAvailability(UserReadGuard user)
        {
            // The full resource price is passed, together with the missing dragon resources and
            // points.
            var price = GetLevelInfo().ImprovementPrice.Resources;

            if (MiniBankHelper.TryOpenMissingResourcesPopup(price, GetMissingDragonResources(user), GetMissingDragonPoints(user), MissingResourcesMode.VariaResourcesInfo))
            {
                return false;
            }

            if (user.Dragon.Abilities.Any(a => a.ConstructionInfo.IsInProgress))
            {
                AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup,
                    new ConstructionAvailabilityContext.State
                    {
                        AbilityType = GetAbilityType(),
                    });

                return false;
            }

            return true;
        }

        private Ability GetAbility(UserReadGuard user)
        {
            return user.Dragon.GetAbility(CurrentState.TypeId);
        }

        private AbilityType GetAbilityType()
        {
            return StaticData.Current.DragonAbilitiesData.GetAbilityType(CurrentState.TypeId);
        }

        /// <summary>
        /// Returns the entry indexed by the Level property, which holds the next level's data, or
        /// null at the top level: with 5 entries, Level 5 gives null.
        /// </summary>
        private AbilityTypeLevelInfo GetLevelInfo()
        {
            var abilityType = GetAbilityType();
            if (abilityType.LevelInfos.Count <= Level)
            {
                Log.Error("Level is out of levelInfo list");
                return null;
            }
            return abilityType.LevelInfos[Level];
        }

        private Resources GetMissingResources(UserReadGuard user)
        {
            var builingTypeLevelInfo = GetLevelInfo();
            var priceResources = builingTypeLevelInfo.ImprovementPrice.Resources;
            if (priceResources != null && !user.Resources.IsEnough(priceResources))
            {
                // The missing amount is the price's Clone() minus the user's raw resources; the
                // method returns null when there is no price or the user has enough.
                return builingTypeLevelInfo.ImprovementPrice.Resources.Clone().Substract(user.Resources.Raw);
            }
            return null;
        }

        private DragonResources GetMissingDragonResources(UserReadGuard user)
        {
            var builingTypeLevelInfo = GetLevelInfo();
            var priceResources = builingTypeLevelInfo.ImprovementPrice.DragonResources;
            if (priceResources != null && !user.Dragon.IsEnough(priceResources))
            {
                return builingTypeLevelInfo.ImprovementPrice.DragonResources.Clone().Substract(user.Dragon.Resources);
            }
            return null;
        }

        /// <summary>
        /// Dragon point shortfall clamped at 0: a price of 120 with 80 points gives 40, and with
        /// 150 points gives 0. It is also 0 at the top level, where no level info exists.
        /// </summary>
        private int GetMissingDragonPoints(UserReadGuard user)
        {
            var builingTypeLevelInfo = GetLevelInfo();
            if (builingTypeLevelInfo == null)
            {
                return 0;
            }
            var points = builingTypeLevelInfo.ImprovementPrice.DragonPoints - user.Dragon.Points;
            return points <= 0 ? 0 : (int)points;
        }

        #region Actions

        public void OnBuyClick()
        {
            // The availability check runs inside the read guard, which is disposed before the
            // command executes; once the command finishes, the form resubscribes so Subscribe sees
            // the research state.
            using (var user = AppModel.ReadUser())
            {
                if (!CheckResearchAvailability(user))
                {
                    return;
                }
            }

            var cmd = new ImproveAbilityCmd(CurrentState.TypeId);
            cmd.IfFinished(MarkAsDirtyAndResubscribe).Execute();
        }

        public void OnBoostClick()
        {
            // The ability reference and the cost are captured inside the guard, so the commands
            // and forms below can use them after the guard is released.
            var ability = default(UserRef<Ability>);
            var boostCost = default(Resources);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                ability = new UserRef<Ability>(user, user.Dragon.GetAbility(CurrentState.TypeId));
                boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, CurrentState.TypeId);
            }

            // A price of zero or less is a free boost, run directly and guarded by
            // _isBoostCmdInProgress.
            if (boostCost.GetAny() <= 0)
            {
                if (_isBoostCmdInProgress)
                {
                    return;
                }

                _isBoostCmdInProgress = true;
                new BuyAbilityBoostCmd(ability)
                .IfFinished(cmd =>
                {
                    _isBoostCmdInProgress = false;
                })
                .Execute();
            }
            else if (GoldMoneyBoost.Value)
            {
                // The purchase is validated first, and the boost command runs only from the OK
                // callback.
                MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = boostCost,
                    OnOkCallback = new BuyAbilityBoostCmd(ability).Execute,
                });
            }
            else
            {
                // Remaining case: a paid boost without GoldMoneyBoost, handed to the boost form
                // for this ability.
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(ability));
            }
        }

        public void OnCancelClick()
        {
            var cmd = new CancelImproveAbilityCmd(CurrentState.TypeId);
            // Resubscribing after the cancel lets Subscribe re-read whether research is still
            // running.
            cmd.IfFinished(MarkAsDirtyAndResubscribe).Execute();
        }

        #endregion
    }
}
