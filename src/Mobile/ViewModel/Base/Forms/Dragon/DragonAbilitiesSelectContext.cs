/*
 * Builds the form where the player picks which dragon abilities are active, split into simple and
 * VIP lists. Initialize fills both lists from the dragon's activable abilities and marks those
 * already selected, and Refresh repeats that only while the form state asks for a reset. Each tap
 * on an item goes through a select handler and then recounts the selection, which sets the
 * counters and, when the active-abilities limit feature is on, locks unselected items once the
 * limit is reached. Saving sends the selected ids as one command, with a flag that blocks a second
 * send until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Dragon.Commands;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    public class DragonAbilitiesSelectContext : FormContext<DragonAbilitiesSelectContext.State>
    {
        public readonly IntProperty SelectedAbilitiesCount = new IntProperty();
        public readonly IntProperty SelectedVipAbilitiesCount = new IntProperty();
        public readonly IntProperty MaxAbilitiesCount = new IntProperty();
        public readonly ContextList<DragonBonusSelectionListItemContext> SimpleAbilities = new ContextList<DragonBonusSelectionListItemContext>();
        public readonly ContextList<DragonBonusSelectionListItemContext> VipAbilities = new ContextList<DragonBonusSelectionListItemContext>();
        public readonly BoolProperty ShowSimpleAbilities = new BoolProperty(true);
        public readonly BoolProperty ShowVipAbilities = new BoolProperty(true);

        /// <summary>
        /// Set while a save command is running so repeated save taps do not send it twice; cleared
        /// when the command finishes, whatever its outcome.
        /// </summary>
        private bool _saveCommandSent;

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-dragonAbilitiesSelectionForm-title");
            HelpText.Set("forms-dragonAbilitiesSelectionForm-help");

            ResetData(user);
        }

        /// <summary>
        /// Rebuilds the lists and counters from the user's data, discarding any unsaved toggles,
        /// then clears the state flag so later refreshes keep the player's picks.
        /// </summary>
        private void ResetData(UserReadGuard user)
        {
            FillAbilities(user);
            CalculateSelectedCount(user);

            CurrentState.ResetSelection = false;
        }

        /// <summary>
        /// Each time the form is enabled, both sections start expanded.
        /// </summary>
        protected override void OnEnabled()
        {
            ShowSimpleAbilities.Set(true);
            ShowVipAbilities.Set(true);
        }

        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();

            if (CurrentState.ResetSelection)
            {
                ResetData(user);
            }
        }

        /// <summary>
        /// Lists are rebuilt from the dragon's activable abilities after sorting. Simple items get
        /// indices 0 to n-1 and VIP items continue from n, so with 4 simple and 2 VIP abilities the
        /// VIP items get 4 and 5. Nothing is filled when the dragon has no abilities.
        /// </summary>
        private void FillAbilities(UserReadGuard user)
        {
            if (user.Dragon.Abilities == null)
                return;

            var abilities = user.Dragon.GetActivableAbilities(true).ToList();
            abilities.Sort(DragonHelpers.DragonAbilitiesComparer);
            SimpleAbilities.Set(user, abilities.Where(ability => ability.AbilityType.GroupId != AbilityGroupId.Vip) 
                .Select((ability, i) => new DragonBonusSelectionListItemContext.SelectionState(i)
                {
                    TypeId = ability.TypeId,
                    OnSelect = OnSimpleSelect,
                }));

            VipAbilities.Set(user, abilities.Where(ability => ability.AbilityType.GroupId == AbilityGroupId.Vip) 
                .Select((ability, i) => new DragonBonusSelectionListItemContext.SelectionState(i + SimpleAbilities.Count)
                {
                    TypeId = ability.TypeId,
                    OnSelect = OnVipSelect,
                }));

            if (user.Dragon.SelectedAbilities != null)
            {
                foreach (var context in SimpleAbilities.List.Union(VipAbilities.List))
                {
                    context.IsSelected.Set(user.Dragon.SelectedAbilities.Any(i => i == context.AbilityId.Value));
                }
            }
        }

        /// <summary>
        /// Selected items are never locked, so deselecting always stays possible. Example with a
        /// limit of 3: two simple and no VIP selected gives a total of 2, and nothing is locked.
        /// Selecting a VIP makes it 3, and every unselected simple item locks. VIP locks are
        /// recomputed only while no VIP is selected, so the other VIPs stay unlocked. Tapping one
        /// of them swaps the selection and leaves the total at 3.
        /// </summary>
        private void CalculateSelectedCount(UserReadGuard user)
        {
            var simpleCount = SimpleAbilities.List.Count(context => context.IsSelected);
            var vipCount = VipAbilities.List.Count(context => context.IsSelected);
            var totalCount = simpleCount + vipCount;
            SelectedAbilitiesCount.Set(totalCount);
            SelectedVipAbilitiesCount.Set(vipCount);
            // When the limit feature is off, the maximum shows 0 and no item is ever locked here.
            MaxAbilitiesCount.Set(AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled ? user.Dragon.MaxActiveAbilitites : 0);

            if (AppModel.Settings.Features.Dragon.ActiveAbilitiesLimitEnabled)
            {
                foreach (var context in SimpleAbilities)
                {
                    context.IsLocked.Set(!context.IsSelected && (totalCount >= user.Dragon.MaxActiveAbilitites));
                }

                if (vipCount == 0)
                {
                    foreach (var context in VipAbilities)
                    {
                        context.IsLocked.Set(!context.IsSelected && (totalCount >= user.Dragon.MaxActiveAbilitites));
                    }
                }
            }
        }

        /// <summary>
        /// A locked item ignores the tap, but the counts and locks are still recomputed.
        /// </summary>
        private void OnSimpleSelect(DragonBonusSelectionListItemContext item)
        {
            if (!item.IsLocked)
            {
                item.IsSelected.Set(!item.IsSelected);
            }

            using (var guard = AppModel.ReadUserOrUseCurrent())
            {
                CalculateSelectedCount(guard);
            }
        }

        /// <summary>
        /// At most one VIP ability can be selected: choosing an unlocked VIP clears every other
        /// VIP, and tapping the selected one only deselects it.
        /// </summary>
        private void OnVipSelect(DragonBonusSelectionListItemContext item)
        {
            if (item.IsSelected)
            {
                item.IsSelected.Set(false);
            }
            else if (!item.IsLocked)
            {
                foreach (var context in VipAbilities)
                {
                    context.IsSelected.Set(context == item);
                }
            }

            using (var guard = AppModel.ReadUserOrUseCurrent())
            {
                CalculateSelectedCount(guard);
            }
        }

        /// <summary>
        /// An empty selection is rejected with a message box and no command is sent. On success the
        /// previous form is opened.
        /// </summary>
        public void OnSaveChanges()
        {
            if (_saveCommandSent)
                return;

            var selected = SimpleAbilities.List.Union(VipAbilities.List).Where(context => context.IsSelected.Value).Select(context => context.AbilityId.Value).ToList();
            if (selected.Count == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-dragonAbilitiesSelection-noSelectedAbilities"), DialogResult.Ok);
                return;
            }

            var command = new SaveAbilitiesCmd(selected);
            command.IfStarting(() => { _saveCommandSent = true; })
                .IfOk(() => { AppViewModel.Forms.OpenPrevious(); })
                .IfFinished(() => { _saveCommandSent = false; })
                .Execute();
        }

        public void OnShowSimpleAbilities()
        {
            ShowSimpleAbilities.Set(!ShowSimpleAbilities);
        }

        public void OnShowVipAbilities()
        {
            ShowVipAbilities.Set(!ShowVipAbilities);
        }


        /// <summary>
        /// Form state passed in by the caller. ResetSelection set to true makes the next Refresh
        /// reload the selection from the dragon.
        /// </summary>
        public class State
        {
            public bool ResetSelection = true;
        }
    }
}
