/*
 * Drives the action-panel slot for the dragon ability currently under construction: its name,
 * level, remaining time, progress and how it can be boosted. Refresh runs on dragon changes and
 * user normalization. It picks the first ability whose construction is in progress and stores a
 * reference to it. RefreshOnNormalized re-reads that reference to update the time, progress and
 * boost fields, and records which boost mode applies. OnBoostButtonClick later acts on that
 * recorded mode by opening the item boost form, running a free boost command or asking for a
 * crystal purchase. The methods that read the stored ability depend on Refresh having set it
 * first.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelDragonAbilitiesContext : RefreshableContext
    {
        public readonly StringProperty ResearchBadge = new StringProperty();
        public readonly FloatProperty ResearchProgress = new FloatProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly IntProperty TechId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty LevelName = new StringProperty();
        public readonly BoolProperty TimeLeftVisibility = new BoolProperty();
        public readonly IntProperty BoostType = new IntProperty();

        public readonly IntProperty BoostCost = new IntProperty();
        public readonly BoolProperty HasFreeBoost = new BoolProperty();
        public readonly IntProperty AbilityId = new IntProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();

        /// <summary>
        /// Chosen by RefreshOnNormalized and read by OnBoostButtonClick, so a click acts on the
        /// boost mode shown at the last normalized refresh.
        /// </summary>
        private BoostTypes _currentBoostType;

        /// <summary>
        /// Denominator of ResearchBadge, fixed at construction.
        /// </summary>
        private readonly int _maxProcessCount;

        /// <summary>
        /// Replaced on each Refresh; IsNull when no ability is in progress.
        /// </summary>
        private UserRef<Ability> _currentAbility;
        /// <summary>
        /// Set only when an in-progress ability is found, so it keeps the last found type after
        /// that ability stops being in progress; OpenAbilityInfo reads it.
        /// </summary>
        private AbilityType _abilityType;


        /// <summary>
        /// Pushed to the view as ints through BoostType, so the declaration order fixes the
        /// numbers: 0 for items, 1 for free, 2 for crystals.
        /// </summary>
        private enum BoostTypes
        {
            BoostWithItems,
            FreeBoost,
            BoostWithCrystals
        }

        public ActionPanelDragonAbilitiesContext(int maxProcessCount)
        {
            _maxProcessCount = maxProcessCount;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Dragon.OnChanged);
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Takes the first ability whose construction info exists and reports IsInProgress; if
            // none qualifies the reference is null and the panel shows as idle.
            _currentAbility = new UserRef<Ability>(user,
                user.Dragon.Abilities.FirstOrDefault(ab => ab.ConstructionInfo != null && ab.ConstructionInfo.IsInProgress));

            InProgress.Set(!_currentAbility.IsNull);
            // With nothing in progress only InProgress changes; the other properties keep their
            // previous values.
            if (!InProgress.Value)
            {
                return;
            }

            // Re-enables the normalized callback, which RefreshOnNormalized switches off once the
            // ability reference resolves to nothing.
            Subscriber.EnableOnNormalized(user);

            var ability = _currentAbility.Get(user);

            if (ability == null)
            {
                return;
            }

            _abilityType = ability.AbilityType;

            IsDeveloped.Set(true);
            AbilityId.Set(_abilityType.Id);
            Name.Set(_abilityType.Name);
            // The level text gets the current construction level and the total count of level
            // infos, e.g. 2 and 5.
            LevelName.SetLocalizedValue("forms-techInfo-level", ability.ConstructionInfo.Level, _abilityType.LevelInfos.Count);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var ability = _currentAbility.Get(user);

            // The stored ability is gone, so normalized updates stop until Refresh finds a new one
            // and enables them again.
            if (ability == null)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            var constructionInfo = GetConstructionInfo(user);
            if (constructionInfo != null)
            {
                // While construction is only starting, time and progress are blanked and the boost
                // fields keep their previous values.
                if (constructionInfo.IsStartingProgress)
                {
                    TimeLeft.Set(string.Empty);
                    ResearchProgress.Set(0f);
                }
                else
                {
                    var leftTime = constructionInfo.LeftTime;
                    // Remaining time is shown only above one second; at one second or less, or
                    // with no time at all, the text is empty and the free-boost check receives a
                    // zero span.
                    var inProgress = leftTime != null && leftTime.Value.TotalSeconds > 1;
                    TimeLeft.Set(!inProgress
                        ? string.Empty
                        : FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Short));

                    var progress = constructionInfo.Progress;
                    // Progress arrives as a percentage and is scaled to 0..1, e.g. 45 becomes
                    // 0.45; a missing value gives 0.
                    ResearchProgress.Set(!progress.HasValue ? 0f : progress.Value / 100f);

                    var boostCost = GetBoostCost(user);
                    // A missing price or a gold price of zero counts as free. Otherwise the mode
                    // is items when the user owns time-boost items and crystals when not. For
                    // example, 30 gold with no items gives BoostWithCrystals and BoostCost 30.
                    var showSkipButton = boostCost == null || boostCost.GoldMoney == 0;
                    _currentBoostType = !showSkipButton
                        ? (BoostsHelper.HasTimeBoostItems(user) ? BoostTypes.BoostWithItems : BoostTypes.BoostWithCrystals)
                        : BoostTypes.FreeBoost;
                    BoostCost.Set(!showSkipButton ? (int)boostCost.GoldMoney : 0);
                    BoostType.Set((int)_currentBoostType);
                    HasFreeBoost.Set(user.Shop.IsFreeBoost(inProgress ? leftTime.Value : new TimeSpan()));
                }
            }
            else
            {
                TimeLeft.Set(string.Empty);
                ResearchProgress.Set(0f);
                HasFreeBoost.Set(false);
            }

            // Argument 1 comes first in the format, so the badge reads the construction count (1
            // or 0) over _maxProcessCount, e.g. "1/3".
            ResearchBadge.SetFormat("{1}/{0}", _maxProcessCount, constructionInfo == null ? 0 : 1);
        }

        /// <summary>
        /// Instant-boost price keyed by the ability's type id; null when the reference no longer
        /// resolves.
        /// </summary>
        protected Resources GetBoostCost(UserReadGuard user)
        {
            var ability = _currentAbility.Get(user);
            return ability == null ? null : user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.AbilityType.Id);
        }

        public ConstructionObjInfo GetConstructionInfo(UserReadGuard user)
        {
            var ability = _currentAbility.Get(user);
            return ability == null ? null : ability.ConstructionInfo;
        }

        protected void OpenDragonAbilities()
        {
            AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.AbilitiesTree));
        }

        public void OpenAbilityInfo()
        {
            AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm, new DragonAbilityInfoContext.State
            {
                TypeId = _abilityType.Id,
                OpenPreviousAfterResearch = true
            });
        }

        /// <summary>
        /// Does nothing when Refresh found no ability in progress.
        /// </summary>
        protected void OnBoostButtonClick()
        {
            if (_currentAbility.IsNull)
            {
                return;
            }

            switch (_currentBoostType)
            {
                case BoostTypes.BoostWithItems:
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_currentAbility));
                    break;
                case BoostTypes.FreeBoost:
                    new BuyAbilityBoostCmd(_currentAbility).Execute();
                    break;
                case BoostTypes.BoostWithCrystals:
                    // The price is read under a short-lived user guard that is disposed before the
                    // purchase dialog opens; the buy command is handed over as the OK callback.
                    Resources price;
                    using (var userGuard = AppModel.ReadUserOrUseCurrent())
                    {
                        var ability = _currentAbility.Get(userGuard);
                        price = userGuard.Shop
                            .GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.AbilityType.Id);
                    }

                    MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                    {
                        Price = price,
                        OnOkCallback = new BuyAbilityBoostCmd(_currentAbility).Execute
                    });
                    break;
            }
        }

        /// <summary>
        /// Lazily yields the first count required objects, each without a separator, then stops.
        /// For example, count 2 over five objects yields two states, and a count of zero or less
        /// yields none.
        /// </summary>
        protected IEnumerable<RelatedObjItemContext.State> GetRequiredObjList(IEnumerable<RequiredObject> requiredObjects, int count)
        {
            foreach (var requiredObject in requiredObjects)
            {
                if (count-- > 0)
                {
                    yield return new RelatedObjItemContext.State()
                    {
                        RequiredObject = requiredObject,
                        ShowSeparator = false
                    };
                    continue;
                }
                yield break;
            }
        }
    }
}
