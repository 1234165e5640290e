/*
 * Builds the garrison tab for one emitter location as a single list of slot rows: a header row,
 * then the free unit slots, then the paid ones. The first refresh after the tab is enabled only
 * reloads locations. Later refreshes read the location's tower data and rebuild the list. Players
 * with one of the three low alliance ranks get a warning row in place of the header. Every row is
 * an EmitterUnitsSlotItem filled from TroopInSectorItemContext.Params.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmmiterUnits;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Core.Model.Common;
using Assets.Mobile.ViewModel.Base.Forms.TowerTroopsPermissionsForm;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Emitters.EmitterUnits
{
    public class EmitterGarrisonWithLimitsContext : EmitterUnitsTabContext
    {
        public readonly Collection<EmitterUnitsSlotItem> UnitsSlotsList = new Collection<EmitterUnitsSlotItem>();
        public readonly BoolProperty HasLowRank = new BoolProperty();
        public readonly BoolProperty RememberScrollPosition = new BoolProperty();
        /// <summary>
        /// Set on enabling and cleared by the next Refresh, so every re-enable forces a location
        /// reload before any rows are built.
        /// </summary>
        private bool _isDirty;

        public EmitterGarrisonWithLimitsContext()
        {
        }

        /// <summary>
        /// Resets the load and scroll state each time the tab is shown, so no stale list from an
        /// earlier visit survives.
        /// </summary>
        protected override void OnEnabled()
        {
            base.OnEnabled();
            _isDirty = true;
            IsFirstResresh = true;
            RememberScrollPosition.Set(true);
        }

        /// <summary>
        /// Needs a resolvable location and tower data with unit slots; if either is missing, the
        /// current list is left untouched.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            if (LocationRef.IsNull) return;

            // The refresh that clears the flag only calls LoadLocations and returns, so the list
            // is first built on the refresh after it.
            if (_isDirty)
            {
                _isDirty = false;
                LoadLocations();
                return;
            }

            var location = LocationRef.Get(user);

            var towerData = location.GameData.TowerData;

            if (towerData?.UnitSlots == null) return;

            // Scroll position is kept only while the location shown matches the absolute value of
            // LocationId; rows store the location as a negated id, so -7 still matches location 7.
            RememberScrollPosition.Set(location.Id == System.Math.Abs(LocationId)); 

            base.Refresh(user);
            HasLowRank.Set(user.Alliance.HasOneOfThreeLowRangs);
            // Rank decides the first row: low-rank players get one warning row, others get the
            // general row listing foreign units in the emitter.
            var generalCategory = user.Alliance.HasOneOfThreeLowRangs ? CreateNordsEmptyTroopInSectorItems(user, TroopsHelpers.TroopsFilterCategories.AllyUnitInEmitter, location) : GetGeneralCategory(user, location);
            var payFreeSlots = GetUnitSlotsList(user, towerData.UnitSlots, true, location);
            var paidSlots = GetUnitSlotsList(user, towerData.UnitSlots, false, location);
            
            // The final order is header row, then free slots, then paid slots.
            UnitsSlotsList.Set(generalCategory.Concat(payFreeSlots).Concat(paidSlots));
        }

        /// <summary>
        /// Repeat with a count of 1 yields the one item created by this call; it does not create a
        /// new item on each enumeration.
        /// </summary>
        private static IEnumerable<EmitterUnitsSlotItem> CreateNordsEmptyTroopInSectorItems(UserReadGuard user, TroopsHelpers.TroopsFilterCategories filter, Location location)
        {
            return Enumerable.Repeat(ContextUtils.Make<EmitterUnitsSlotItem, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params
            {
                Filter = filter,
                IsLastInList = true,
                ItemUsageType = TroopInSectorItemContext.UsageType.WarningMessage,
                Location = location,
            }), 1);
        }

        /// <summary>
        /// The header row has no unit slot, so EmitterUnitsSlotItem.Set stops before adding slot
        /// text, title or price.
        /// </summary>
        private static IEnumerable<EmitterUnitsSlotItem> GetGeneralCategory(UserReadGuard user, Location location)
        {
            EmitterUnitsSlotItem generalCategory = new EmitterUnitsSlotItem();
            generalCategory.Set(user, new TroopInSectorItemContext.Params
            {
                Location = location,
                TargetId = -location.Id,
                IsFirstInList = true,
                IsLastInList = true,
                ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo,
                Filter = TroopsHelpers.TroopsFilterCategories.AllUnitsInEmitter,
            });

            // Fills the row's troop figures from all units in the world data, filtered to the
            // emitter and treated as foreign-owned.
            generalCategory.TroopsParameters.Set(user, location.GameData.WorldData.Units, TroopsHelpers.TroopsFilterCategories.AllUnitsInEmitter, TroopsOwnerType.Foreign);
            return Enumerable.Repeat(generalCategory, 1);
        }

        /// <summary>
        /// Orders free slots as the current user's slot first, then slots held by other players,
        /// then empty ones; each group keeps its input order.
        /// </summary>
        private static IEnumerable<TowerUnitSlot> SortPayFreeTowerSlots(IEnumerable<TowerUnitSlot> unitSlots)
        {
            // Materialising once lets the three filters below all read the same list instead of
            // re-running the free-slot check.
            var payFreeSlots = unitSlots.Where(s => UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)).ToList();
            var enteredUsers = payFreeSlots.Where(s => s.UserId.HasValue && s.UserId.Value != AppModel.UserId);
            var thisUser = payFreeSlots.Where(s => s.UserId.HasValue && s.UserId.Value == AppModel.UserId);
            var notSetSlots = payFreeSlots.Where(s => !s.UserId.HasValue);
            return thisUser.Concat(enteredUsers).Concat(notSetSlots);
        }

        /// <summary>
        /// An iterator, so its body runs only when the sequence is enumerated. With isPayFree it
        /// yields the sorted free slots; otherwise it yields the slots that fail the free check, in
        /// their original order.
        /// </summary>
        private IEnumerable<EmitterUnitsSlotItem> GetUnitSlotsList(UserReadGuard user, IEnumerable<TowerUnitSlot> unitSlots, bool isPayFree, Location location)
        {
            var payFree = unitSlots.Where(s => !UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId));
            var slots = isPayFree ? SortPayFreeTowerSlots(unitSlots.Where(s => UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId))) : payFree;
            // A free slot is unavailable to a player who already holds another slot here.
            var unitInOtherSlot = unitSlots.Any(s => s.UserId == AppModel.UserId);
            foreach (var slot in slots)
            {
                yield return ContextUtils.Make<EmitterUnitsSlotItem, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params()
                {
                    Location = location,
                    UnitsSlot = slot,
                    Filter = TroopsHelpers.TroopsFilterCategories.AllyUnitsAll,
                    ItemUsageType = UnitHelper.GetItemUsageType(slot, location, user.Alliance.HasOneOfThreeLowRangs, unitInOtherSlot),
                });
            }
            
        }

        /// <summary>
        /// Opens the tower troop permissions form for this alliance with return-attack permissions
        /// turned off.
        /// </summary>
        public void OnOpenReturnBackFromSlotRights()
        {
            AppViewModel.Forms.Open(FormType.TowerTroopsPermissionsForm, new TowerTroopsPermissionsContext.State()
            {
                AllianceId = AllianceId,
                IsReturnAttackPermissions = false,
            });
        }

    }
}
