/*
 * Drives the dragon info tab, which shows the dragon's name, resources, time left and a slot list
 * of selected abilities with their total activation price. Refresh fills everything when the
 * dragon changes, and while the dragon is active, normalization ticks also update the countdown.
 * Activation goes through CheckAndExecuteActivation, where each check either passes or opens a
 * dialog and stops the chain. A Yes in a dialog may restart the chain or go straight to
 * ExecuteActivation. The three overflow flags carry the user's acknowledgments across these
 * restarts within one activation attempt.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    using Assets.Core.Model;
    using Assets.Core.Model.Common.Localization;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Dragon;
    using Assets.Core.Model.Gameplay.Dragon.Commands;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Core.ViewModel;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.ViewModel.Common.Contextes.States;
    using Assets.Core.ViewModel.Common.Misc;
    using Assets.Core.ViewModel.Common.Navigation;
    using Assets.Mobile.ViewModel.Base.Helpers;
    using System;
    using System.Linq;

    public class DragonInfoTabContext : RefreshableContext
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly BoolProperty DragonIsActive = new BoolProperty();
        public readonly ContextList<DragonBonusListItemContext> Abilities = new ContextList<DragonBonusListItemContext>();
        public readonly StringProperty LeftTime = new StringProperty();
        public readonly DragonResourcesContext UserDragonResources = new DragonResourcesContext();
        public readonly DragonResourcesContext Price = new DragonResourcesContext();

        public readonly BoolProperty HasSelectedAbility = new BoolProperty();

        /// <summary>
        /// Set when the user accepts losing that resource kind to store overflow; reset only in
        /// OnActivateDragon.
        /// </summary>
        private bool _ignoreUraniumOverflow;
        private bool _ignoreTitaniteOverflow;
        private bool _ignoreMoneyOverflow;

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Dragon.OnChanged);

            // Normalization updates only drive the running countdown, so they are subscribed only
            // while the dragon is active.
            if (user.Dragon.IsActive())
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // The dragon went inactive since subscribing, so the tab is marked dirty and
            // resubscribed; the countdown is still updated below.
            if (!user.Dragon.IsActive())
            {
                MarkAsDirtyAndResubscribe();
            }

            UpdateBonusActivityState(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            UserDragonResources.Set(user.Dragon.Resources, dragonPoints: user.Dragon.Points);
            Name.Set(user.Dragon.Name);
            HasSelectedAbility.Set(user.Dragon.SelectedAbilities != null && user.Dragon.SelectedAbilities.Any());

            UpdateBonusActivityState(user);
            FillBonusesList(user);
        }

        private void UpdateBonusActivityState(UserReadGuard user)
        {
            var isActive = user.Dragon.IsActive();
            DragonIsActive.Set(isActive);
            // When active, this is the time remaining until ActivationFinishTime at the normalized
            // clock. When inactive, it is the configured full duration, so a setting of 24 shows
            // 24 hours.
            var timeSpan = isActive
                ? user.Dragon.ActivationFinishTime.Value - user.Normalization.Time
                : TimeSpan.FromHours(AppModel.Settings.Features.Dragon.AbilityExpirationTimeInHours);
            LeftTime.Set(timeSpan.GetDateTimeString(DateFormatModes.ThreeValues));
        }

        private void FillBonusesList(UserReadGuard user)
        {
            var states = new System.Collections.Generic.List<DragonBonusListItemContext.State>();
            // When SelectedAbilities already is a List<int>, that same instance is used, so the
            // in-place Sort below reorders the dragon's own list; otherwise a new list is built
            // and sorted.
            var list = (user.Dragon.SelectedAbilities as System.Collections.Generic.List<int>) ?? user.Dragon.SelectedAbilities?.ToList();
            if (list == null)
            {
                Price.Set(DragonResources.Zero);
            }
            else
            {
                var price = user.Dragon.GetActivationPrice(list);

                // Missing resources are the price minus what the dragon holds, so each resource
                // can be marked as short; with no dragon resources, nothing is marked.
                Price.Set(price, missingResources: (user.Dragon.Resources == null ? null : price.Clone().Substract(user.Dragon.Resources)));

                list.Sort(DragonHelpers.ActivationSelectionDragonAbilitiesComparer);
            }

            // With the limit on, the list always has MaxActiveAbilitiesCount slots whatever the
            // selection; otherwise there is one row per selected ability, or none.
            var bonusCount = AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled
                ? AppModel.Settings.Features.Dragon.MaxActiveAbilitiesCount
                : list?.Count ?? 0;

            for (var i = 0; i < bonusCount; i++)
            {
                // Slots past the selection get TypeId 0 as empty, so a limit of 4 with 2 selected
                // gives two filled and two empty rows; force stays 0 for empty slots.
                var typeId = list != null && i < list.Count ? list[i] : 0;
                var force = 0;
                if (typeId > 0)
                {
                    user.Dragon.SelectedAbilitiesLevelById.TryGetValue(typeId, out force);
                }

                // Slots at or past the dragon's MaxActiveAbilitites are locked, so with 3 allowed,
                // index 3 is locked. LevelInfoByForce carries the stored level only while the
                // dragon is active and the level is positive.
                states.Add(new DragonBonusListItemContext.State
                {
                    IsLocked = AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled && (i >= user.Dragon.MaxActiveAbilitites),
                    TypeId = typeId,
                    LevelInfoByForce = user.Dragon.IsActive() && (force > 0) ? force : (int?) null
                });
            }

            Abilities.Set(user, states);
        }

        /// <summary>
        /// Passes when at least one ability is selected; otherwise opens an alert offering the
        /// selection form and returns false at once, without waiting for the answer.
        /// </summary>
        private bool CheckIfSelected(UserReadGuard user)
        {
            if (user.Dragon.SelectedAbilities != null && user.Dragon.SelectedAbilities.Any())
            {
                return true;
            }

            AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContextState
            {
                Buttons = DialogResult.Yes | DialogResult.No,
                Message = Localizer.Instance.Localize("popup-dragonInfo-noSelectedAbilities"),
                IsCancellable = true,
                OnDialogResult = result =>
                {
                    if (result == DialogResult.Yes || result == DialogResult.Ok)
                    {
                        DragonHelpers.OpenSelectAbilitiesForm();
                    }
                }
            });

            return false;
        }

        /// <summary>
        /// Passes when the dragon can pay for all selected abilities; otherwise offers the
        /// selection form the same way as CheckIfSelected and returns false.
        /// </summary>
        private bool CheckIfResourcesEnough(UserReadGuard user)
        {
            if (user.Dragon.IsEnough(user.Dragon.GetActivationPrice(user.Dragon.SelectedAbilities)))
            {
                return true;
            }

            AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContextState
            {
                Buttons = DialogResult.Yes | DialogResult.No,
                Message = Localizer.Instance.Localize("popup-dragonInfo-notEnoughDragonResources"),
                IsCancellable = true,
                OnDialogResult = result =>
                {
                    if (result == DialogResult.Yes || result == DialogResult.Ok)
                    {
                        DragonHelpers.OpenSelectAbilitiesForm();
                    }
                }
            });

            return false;
        }

        /// <summary>
        /// Stops at the first overflow entry that loses a resource kind not yet acknowledged. An
        /// entry losing uranium and titanite still stops when only uranium was accepted. The
        /// entry's message and building name fill the warning.
        /// </summary>
        private bool CheckStoreCapacity(UserReadGuard user)
        {
            if (user.Dragon.SelectedAbilities == null)
            {
                return true;
            }
            var lostResourcesList = DragonHelpers.CheckStoreCapacity(user.Dragon.SelectedAbilities.Select(i => user.Dragon.GetAbility(i)),
                true);
            foreach (var overflow in lostResourcesList)
            {
                if ((overflow.Res.Uranium > 0 && !_ignoreUraniumOverflow) ||
                    (overflow.Res.Titanite > 0 && !_ignoreTitaniteOverflow) ||
                    (overflow.Res.Money > 0 && !_ignoreMoneyOverflow))

                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("forms-dragonInfo-resource-loss", overflow.Message, overflow.BuildingName),
                        DialogResult.Yes | DialogResult.No, true,
                        result =>
                        {
                            if (result == DialogResult.Yes)
                            {
                                // Every resource kind lost in this entry is acknowledged per Yes:
                                // Money, Uranium, Titanite.
                                if (overflow.Res.Money > 0)
                                {
                                    _ignoreMoneyOverflow = true;
                                }
                                if (overflow.Res.Uranium > 0)
                                {
                                    _ignoreUraniumOverflow = true;
                                }
                                if (overflow.Res.Titanite > 0)
                                {
                                    _ignoreTitaniteOverflow = true;
                                }
                                // Restarts the whole chain, so the earlier checks run again and
                                // the next unacknowledged entry, if any, raises its own warning;
                                // entries losing uranium and then money need two Yes answers.
                                CheckAndExecuteActivation();
                            }
                        },
                        null, null, false, ButtonColor.Red);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The checks run in this order and short-circuit, so only the first failing one shows a
        /// dialog.
        /// </summary>
        private void CheckAndExecuteActivation()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!CheckIfSelected(user) ||
                    !CheckIfResourcesEnough(user) ||
                    !CheckStoreCapacity(user) ||
                    !CheckIfNoEmptySlots(user))
                {
                    return;
                }
            }

            // Runs after the using block ends, so the user guard is already disposed when the
            // command starts.
            ExecuteActivation();
        }

        /// <summary>
        /// Warns when the limit is on and the selected count differs from MaxActiveAbilitites. Yes
        /// activates directly, without rerunning the earlier checks.
        /// </summary>
        private bool CheckIfNoEmptySlots(UserReadGuard user)
        {
            if (!AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled ||
                user.Dragon.SelectedAbilities.Count() == user.Dragon.MaxActiveAbilitites)
            {

                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-dragonInfo-emptySlotWarning"),
                    DialogResult.Yes | DialogResult.No, true,
                    (result) =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            ExecuteActivation();
                        }
                    }, null, null, false, ButtonColor.Red);
            return false;
        }

        private void ExecuteActivation()
        {
            var cmd = new ActivateAbilitiesCmd();
            // On completion, the tab is marked dirty and resubscribed, so Subscribe sees the new
            // active state and adds the normalization subscription.
            cmd.IfFinished(MarkAsDirtyAndResubscribe).Execute();
        }

        public void OnChangeName()
        {
            AppViewModel.Popups.Open(PopupType.ChangeDragonNamePopup, null);
        }

        public void OnSelectAbilities()
        {
            DragonHelpers.OpenSelectAbilitiesForm();
        }

        /// <summary>
        /// Clears acknowledgments from any earlier attempt so each new activation asks about
        /// overflow again; the Yes path in CheckStoreCapacity calls CheckAndExecuteActivation
        /// directly to keep them.
        /// </summary>
        public void OnActivateDragon()
        {
            _ignoreUraniumOverflow = false;
            _ignoreTitaniteOverflow = false;
            _ignoreMoneyOverflow = false;
            CheckAndExecuteActivation();
        }
    }
}
