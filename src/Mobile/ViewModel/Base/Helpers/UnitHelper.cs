/*
 * Maps game units and troop filter categories to what the command-center, emitter and
 * alliance-city troop lists show: localized titles and empty-list texts, unit states, order kinds,
 * and the TroopInSectorItemContext.Params objects each list row is built from. Owner checks
 * compare unit or slot user ids with AppModel.UserId to tell the current user's units from those
 * of others. The filter category passed in by the caller picks the string keys, order ids and
 * owner types. The list builders set first/last flags, usage types and troop data, and these
 * decide how each row is drawn. Slot helpers read StaticData.Current.TowerData to decide whether a
 * tower unit slot is free, paid or locked. The class keeps no mutable state; its static arrays are
 * fixed lookup sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class UnitHelper
    {
        /// <summary>
        /// The only categories IsAllyTroopsCategory accepts. The broader "all units" categories are
        /// not in this set.
        /// </summary>
        private static readonly TroopsHelpers.TroopsFilterCategories[] AllyFilterCategories =
        {
            TroopsFilterCategories.AllyUnit,
            TroopsFilterCategories.AllyUnitInEmitter,
            TroopsFilterCategories.AllyUnitInAllianceCity
        };

        /// <summary>
        /// Broader friendly and all-unit categories exposed to callers; none of them is in
        /// AllyFilterCategories.
        /// </summary>
        public static readonly TroopsHelpers.TroopsFilterCategories[] CommonFilterCategories =
        {
            TroopsFilterCategories.AllFriendly,
            TroopsFilterCategories.AllyUnitsAll,
            TroopsFilterCategories.AllUnitsInEmitter,
            TroopsFilterCategories.AllUnitsInAllianceCity
        };

        /// <summary>
        /// Raw values cast to TroopsFilterCategories in GetCommandCenterTroopsCategories. Their
        /// order sets the row order, and only the last entry is flagged IsLastInList.
        /// </summary>
        private static readonly int[] CommandCenterTroopsCategory = { 0, 4 };

        /// <summary>
        /// Categories that GetTroopsOwnerType always treats as the current user's own troops,
        /// whatever owner id is passed.
        /// </summary>
        private static readonly TroopsHelpers.TroopsFilterCategories[] OwnTroopsFilers =
        {
            TroopsFilterCategories.ThisUserAll,
            TroopsFilterCategories.ThisUserInBunker,
            TroopsFilterCategories.ThisUserInOtherSector,
        };

        /// <summary>
        /// Each value pairs with one of the Unit state properties that GetUnitState checks.
        /// </summary>
        public enum UnitState
        {
            StateMovingForward = 0,
            StateMovingBack = 1,
            UnitStateInSector = 2,
            UnitStatePendingArrival = 3,
            UnitStatePendingDepartureBack = 4,
            UnitStateCanceling = 5,
            UnitStateCancelationFailed = 6,
        }

        /// <summary>
        /// Own when the owner id equals the current user or the filter is in OwnTroopsFilers; a
        /// null owner id leaves the filter alone to decide. E.g. ThisUserInBunker with a null id
        /// gives Own, while AllyUnit with another user's id gives Foreign.
        /// </summary>
        public static TroopsOwnerType GetTroopsOwnerType(TroopsHelpers.TroopsFilterCategories filter, long? ownerId)
        {
            return ownerId.HasValue && ownerId.Value == AppModel.UserId && ownerId.HasValue
                || OwnTroopsFilers.Contains(filter)
                    ? TroopsOwnerType.Own
                    : TroopsOwnerType.Foreign;
        }

        public static bool IsAllyTroopsCategory(TroopsHelpers.TroopsFilterCategories filterCategory)
        {
            return AllyFilterCategories.Contains(filterCategory);
        }

        /// <summary>
        /// Related pairs of categories share one key, for example the all and ally emitter
        /// categories. A category not listed leaves the title empty, and the empty string is
        /// returned without being localized.
        /// </summary>
        public static string GetItemGeneralTitle(TroopsHelpers.TroopsFilterCategories filter)
        {
            string title = string.Empty;

            switch (filter)
            {
                case TroopsFilterCategories.AllFriendly:
                case TroopsFilterCategories.ThisUserAll:
                    title = "forms-commandCenter-inSectorFriendlyTroops";
                    break;
                case TroopsFilterCategories.ThisUserInBunker:
                    title = "forms-commandCenter-inSectorTroopsInBunker";
                    break;
                case TroopsFilterCategories.AllUnitsInEmitter:
                case TroopsFilterCategories.AllyUnitInEmitter:
                    title = "forms-emitter-unitsTab-allUnitsInEmitter";
                    break;
                case TroopsFilterCategories.AllUnitsInAllianceCity:
                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    title = "forms-allianceCity-unitsTab-allUnitsInAllianceCity";
                    break;
                case TroopsFilterCategories.AllyUnitsAll:
                case TroopsFilterCategories.AllyUnit:
                    title = "forms-commandCenter-inSectorTroopsAllyUnitsTilte";
                    break;
            }

            return title == string.Empty ? title : Localizer.Instance.Localize(title);
        }

        /// <summary>
        /// Checks the state properties in a fixed order and returns the first one that is non-null,
        /// so when several are set the earlier one wins. A unit with both StateMovingForward and
        /// StatePendingArrival reports StateMovingForward. If none of the first six is set,
        /// StateCancelationFailed decides between UnitStateCancelationFailed and
        /// UnitStateCanceling.
        /// </summary>
        public static UnitState GetUnitState(Unit unit)
        {
            if (unit.StateMovingForward != null)
            {
                return UnitState.StateMovingForward;
            }

            if (unit.StateMovingBack != null)
            {
                return UnitState.StateMovingBack;
            }

            if (unit.StateInTargetSector != null)
            {
                return UnitState.UnitStateInSector;
            }

            if (unit.StatePendingArrival != null)
            {
                return UnitState.UnitStatePendingArrival;
            }

            if (unit.StatePendingDepartureBack != null)
            {
                return UnitState.UnitStatePendingDepartureBack;
            }

            if (unit.StateCanceling != null)
            {
                return UnitState.UnitStateCanceling;
            }

            return unit.StateCancelationFailed == null ? UnitState.UnitStateCanceling : UnitState.UnitStateCancelationFailed;
        }

        /// <summary>
        /// Returns a raw localization key, not a localized string. Pending arrival takes precedence
        /// over pending departure back; when neither is set the result is the empty string.
        /// </summary>
        public static string GetMovingUnitPendingStateTitle(Unit unit)
        {
            if (unit.StatePendingArrival != null)
            {
                return "forms-commandCenter-movingUnits-pendingArrival";
            }

            return unit.StatePendingDepartureBack == null ? string.Empty : "forms-commandCenter-movingUnits-pendingDepartureBack";
        }

        /// <summary>
        /// Checks in priority order: a trading payload comes first, then moving back, then the
        /// troops order mapped through GetOrderIdIndex. A unit that matches none of these throws,
        /// so callers must pass units carrying a payload or a return state.
        /// </summary>
        public static UnitOrderId GetUnitOrderIdIndex(Unit unit)
        {
            if (unit.TradingPayload != null)
            {
                return UnitOrderId.Traiding;
            }

            if (unit.StateMovingBack != null)
            {
                // A returning unit is shown as a return, with resources or without.
                return UnitOrderId.Return;
            }

            if (unit.TroopsPayload != null)
            {
                return GetOrderIdIndex(unit.TroopsPayload.Order);
            }

            if (unit.TradingPayload != null)
            {
                return UnitOrderId.Traiding;
            }

            throw new Exception("MovingUnit: OrderId wasn't defined");
        }

        /// <summary>
        /// Unlike GetItemGeneralTitle, every category yields a localized string; any category not
        /// listed gets the ally units title key.
        /// </summary>
        public static string GetHeaderText(TroopsHelpers.TroopsFilterCategories filter)
        {
            string message;
            switch (filter)
            {
                case TroopsFilterCategories.AllUnitsInEmitter:
                case TroopsFilterCategories.AllUnitsInAllianceCity:
                    message = "forms-emitter-unitsTab-allUnits";
                    break;
                case TroopsFilterCategories.AllyUnitInEmitter:
                    message = "forms-emitter-unitsTab-reinforcementUnit";
                    break;
                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    message = "forms-allianceCity-unitsTab-reinforcementUnit";
                    break;
                default:
                    message = "forms-commandCenter-inSectorTroopsAllyUnitsTilte";
                    break;
            }

            return Localizer.Instance.Localize(message);
        }

        /// <summary>
        /// Maps a list filter to the troop order kind used to select troops. The alliance-city
        /// categories, AllFriendly and ThisUserAll all fall through to All.
        /// </summary>
        public static TroopsOrderId GetTroopsOrderIdByFilter(TroopsHelpers.TroopsFilterCategories filter)
        {
            switch (filter)
            {
                case TroopsFilterCategories.AllyUnitsAll:
                case TroopsFilterCategories.AllyUnit:
                case TroopsFilterCategories.ThisUserInOtherSector:
                case TroopsFilterCategories.AllUnitsInEmitter:
                case TroopsFilterCategories.AllyUnitInEmitter:
                    return TroopsOrderId.Reinforcement;
                case TroopsFilterCategories.ThisUserInBunker:
                    return TroopsOrderId.Bunker;
                default:
                    return TroopsOrderId.All;
            }
        }

        /// <summary>
        /// isFirstInList matters only for the two ally categories, where it picks the no-ally-units
        /// text over the new-alliance-member message. Every other category uses the same empty-list
        /// key.
        /// </summary>
        public static string GetUnitEmptyText(TroopsHelpers.TroopsFilterCategories filter, bool isFirstInList)
        {
            string message;
            switch (filter)
            {
                case TroopsFilterCategories.AllyUnitInEmitter:
                    message = isFirstInList ? "forms-emitter-unitsTab-noAllyUnits" : "forms-emitter-unitsTab-newAllianceMemberMessage";
                    break;
                case TroopsFilterCategories.AllUnitsInEmitter:
                    message = "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
                    break;
                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    message = isFirstInList ? "forms-allianceCity-unitsTab-noAllyUnits" : "forms-allianceCity-unitsTab-newAllianceMemberMessage";
                    break;
                case TroopsFilterCategories.AllUnitsInAllianceCity:
                    message = "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
                    break;
                default:
                    message = "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
                    break;
            }

            return Localizer.Instance.Localize(message);
        }

        /// <summary>
        /// Wraps the localized yours-or-alien label in parentheses, giving "(label)".
        /// </summary>
        public static string GetUnitOwnerText(long userId)
        {
            string strKey = userId == AppModel.UserId ? "forms-troopsInfo-yoursUnit" : "forms-troopsInfo-alienUnit";
            return string.Format("({0})", Localizer.Instance.Localize(strKey));
        }

        /// <summary>
        /// Attack and Robbery both map to UnitOrderId.Robbery; any order not listed maps to None.
        /// </summary>
        public static UnitOrderId GetOrderIdIndex(TroopsOrderId orderId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Attack:
                case TroopsOrderId.Robbery:
                    return UnitOrderId.Robbery;
                case TroopsOrderId.Occupation:
                    return UnitOrderId.Occupation;
                case TroopsOrderId.Reinforcement:
                    return UnitOrderId.Reinforcement;
                case TroopsOrderId.Intelligence:
                    return UnitOrderId.Intelligence;
                case TroopsOrderId.Return:
                    return UnitOrderId.Return;
                case TroopsOrderId.Bunker:
                    return UnitOrderId.Bunker;
                default:
                    return UnitOrderId.None;
            }
        }

        /// <summary>
        /// True only for a unit that is not moving back, has a non-zero TargetUserId, and targets
        /// someone other than the current user. A TargetUserId of 0 always gives false.
        /// </summary>
        public static bool GetUnitDirectionType(Unit unit)
        {
            return unit.StateMovingBack == null && unit.TargetUserId != 0 && unit.TargetUserId != AppModel.UserId;
        }

        /// <summary>
        /// True when another user's unit targets the current user, or when a unit is moving back
        /// with TargetUserId 0, whoever owns it.
        /// </summary>
        public static bool CheckIfCurrentUserIsATarrget(Unit unit)
        {
            return (unit.OwnerUserId != AppModel.UserId && unit.TargetUserId == AppModel.UserId)
                    || (unit.StateMovingBack != null && unit.TargetUserId == 0);
        }

        /// <summary>
        /// Builds one row per unit lazily through Select, so the rows are built again each time the
        /// result is enumerated. IsFirstInList also needs needHeader, and IsLastInList also needs
        /// isGeneralList. With three units and the defaults, row 0 is first and row 2 is last.
        /// </summary>
        public static IEnumerable<TroopInSectorItemContext.Params> CreateAllyUnitsList(UserReadGuard user, List<Unit> units,
            TroopsHelpers.TroopsFilterCategories filter, Action loadLocation = null, bool needHeader = true, bool isGeneralList = true)
        {
            return units.Select((unit, i) =>
            {
                var param = new TroopInSectorItemContext.Params
                {
                    IsFirstInList = needHeader && i == 0,
                    CurrnentUnit = unit,
                    Filter = filter,
                    IsLastInList = i == units.Count - 1 && isGeneralList,
                    LoadLocations = loadLocation,
                    ItemUsageType = TroopInSectorItemContext.UsageType.UnitInfo
                };

                // Only the first row carries GeneralTroopsParameters, holding the whole unit list,
                // so totals are read from that row. Owner is set to Foreign whoever owns the
                // units.
                if (i == 0)
                {
                    param.TroopsParameters = new TroopInSectorItemContext.GeneralTroopsParameters
                    {
                        Owner = TroopsOwnerType.Foreign,
                        Units = units
                    };
                }

                return param;
            });
        }

        /// <summary>
        /// Builds the single general-info row for an emitter. TargetId holds the negated location
        /// id; CheckUserSquadAmountInEmitter applies Math.Abs, so such an id still matches.
        /// isLowRang both makes the row unclickable and limits its units to the current user's
        /// through GetAllyTroopsInEmitter.
        /// </summary>
        private static TroopInSectorItemContext.Params GetEmitterGeneralTroopsCategory(List<Unit> units, long locationId, bool isLowRang, TroopsHelpers.TroopsFilterCategories filterCategory)
        {
            var param = new TroopInSectorItemContext.Params
            {
                Filter = filterCategory,
                TargetId = -locationId,
                IsFirstInList = true,
                IsLastInList = true,
                IsUnclickable = isLowRang,
                ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo,
                TroopsParameters = new TroopInSectorItemContext.GeneralTroopsParameters
                {
                    Owner = TroopsOwnerType.Foreign,
                    Units = GetAllyTroopsInEmitter(units, isLowRang),
                }
            };

            return param;
        }

        /// <summary>
        /// Looks up the static slot info by id; an unknown id gives false instead of throwing.
        /// </summary>
        public static bool CheckIfIsFreeUnitSlot(int slotId)
        {
            TowerUnitSlotInfo unitSlotById = StaticData.Current.TowerData.GetUnitSlotById(slotId);
            return unitSlotById != null && unitSlotById.IsPayFree();
        }

        /// <summary>
        /// Returns the single emitter row as a one-element sequence, in the same IEnumerable shape
        /// as the other list builders.
        /// </summary>
        public static IEnumerable<TroopInSectorItemContext.Params> GetEmitterGeneralTroopsCategories(List<Unit> units, long locationId, bool isLowRang, TroopsHelpers.TroopsFilterCategories filterCategory)
        {
            return Enumerable.Repeat(GetEmitterGeneralTroopsCategory(units, locationId, isLowRang, filterCategory), 1);
        }

        /// <summary>
        /// An iterator, so the rows and their troop counts from TroopsFilterHelper are computed
        /// only when the sequence is enumerated. Owner is Own only for ThisUserInBunker.
        /// </summary>
        public static IEnumerable<TroopInSectorItemContext.Params> GetCommandCenterTroopsCategories(UserReadGuard user)
        {
            for (int i = 0; i < CommandCenterTroopsCategory.Length; i++)
            {
                var category = (TroopsHelpers.TroopsFilterCategories) CommandCenterTroopsCategory[i];
                yield return new TroopInSectorItemContext.Params
                {
                    IsFirstInList = false,
                    IsLastInList = i == CommandCenterTroopsCategory.Length - 1,
                    Filter = category,
                    TargetId = AppModel.UserId,
                    ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo,
                    TroopsParameters = new TroopInSectorItemContext.GeneralTroopsParameters
                    {
                        Owner = category == TroopsHelpers.TroopsFilterCategories.ThisUserInBunker 
                            ? TroopsOwnerType.Own : TroopsOwnerType.Foreign,
                        Troops = TroopsFilterHelper.GetFilteredTroops(user, category, default(TroopsFilterHelper.FilterSettings))
                    }
                };
            }
        }

        /// <summary>
        /// Yields two fixed rows: all of the user's troops, taken from CountByType, and then the
        /// bunker troops filtered through TroopsFilterHelper. Neither row is flagged first or last.
        /// </summary>
        public static IEnumerable<TroopInSectorItemContext.Params> GetOnlyOwnTroopsInSector(UserReadGuard user)
        {
            yield return new TroopInSectorItemContext.Params
            {
                IsFirstInList = false,
                IsLastInList = false,
                Filter = TroopsHelpers.TroopsFilterCategories.ThisUserAll,
                TargetId = AppModel.UserId,
                ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo,
                TroopsParameters = new TroopInSectorItemContext.GeneralTroopsParameters
                {
                    Owner = TroopsOwnerType.Own,
                    Troops = user.Troops.Get().CountByType
                }
            };

            yield return new TroopInSectorItemContext.Params
            {
                IsFirstInList = false,
                IsLastInList = false,
                Filter = TroopsHelpers.TroopsFilterCategories.ThisUserInBunker,
                TargetId = AppModel.UserId,
                ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo,
                TroopsParameters = new TroopInSectorItemContext.GeneralTroopsParameters
                {
                    Owner = TroopsOwnerType.Own,
                    Troops = TroopsFilterHelper.GetFilteredTroops(user, TroopsHelpers.TroopsFilterCategories.ThisUserInBunker, default(TroopsFilterHelper.FilterSettings))
                }
            };
        }

        /// <summary>
        /// Keeps other users' units that have arrived in the target sector and carry troops, sorted
        /// by UnitId. Null input gives null, not an empty list.
        /// </summary>
        public static List<Unit> GetAllyUnits(IEnumerable<Unit> units)
        {
            return units == null ? null : (from unit in units
                        where unit.StateInTargetSector != null
                            && unit.OwnerUserId != AppModel.UserId && unit.TroopsPayload != null && unit.TroopsPayload.Troops != null
                          orderby unit.UnitId
                          select unit).ToList();
        }

        /// <summary>
        /// Counterpart for the current user's own units in a target sector. Unlike GetAllyUnits it
        /// requires no troops payload and keeps the input order.
        /// </summary>
        public static List<Unit> GetYoursAllyUnits(IEnumerable<Unit> units)
        {
            return units == null ? null : units.Where(unit => unit.StateInTargetSector != null && unit.OwnerUserId == AppModel.UserId).ToList();
        }

        public static TroopInSectorItemContext.Params CreateEmptyTroopInSectorItem(UserReadGuard user, bool isFirst, TroopsHelpers.TroopsFilterCategories filter)
        {
            // The item is always last and unclickable. isFirst selects the empty unit info over the
            // warning message.
            var param = new TroopInSectorItemContext.Params
            {
                IsFirstInList = isFirst,
                Filter = filter,
                IsLastInList = true,
                IsUnclickable = true,
                ItemUsageType = isFirst
                    ? TroopInSectorItemContext.UsageType.EmptyUnitInfo
                    : TroopInSectorItemContext.UsageType.WarningMessage
            };

            return param;
        }

        /// <summary>
        /// With onlyThisUser false, every unit in a target sector is kept; with true, only the
        /// current user's units. The result is a lazy query, evaluated only when the row's Units
        /// are read, and null input gives null.
        /// </summary>
        private static IEnumerable<Unit> GetAllyTroopsInEmitter(IEnumerable<Unit> units, bool onlyThisUser)
        {
            return units == null ? null : from unit in units
                   where unit.StateInTargetSector != null && (!onlyThisUser || unit.OwnerUserId == AppModel.UserId)
                   select unit;

        }

        /// <summary>
        /// Searches the cached locations for one with tower data whose id equals the absolute
        /// emitter id, so a negated row TargetId also matches. No such location gives false;
        /// otherwise the result is true when LocationsHelper reports a non-zero ally troop amount.
        /// </summary>
        public static bool CheckUserSquadAmountInEmitter(UserReadGuard user, long emitterId)
        {
            List<Location> userAllyLocation = user.Locations.CachedLocations;
            Location userLocation = userAllyLocation.FirstOrDefault(l => l.GameData.TowerData != null && l.Id == Math.Abs(emitterId));
            if (userLocation == null)
            {
                return false;
            }

            return LocationsHelper.GetAllyTroopsInEmitterAmount(userLocation, true) != 0;
        }

        /// <summary>
        /// Checks in order: a null slot, an occupied slot, a free slot, and then the paid-slot
        /// rules from static data. The occupied check comes before IsFree, so a slot with a user id
        /// is never reported as free.
        /// </summary>
        public static TroopInSectorItemContext.UsageType GetItemUsageType(TowerUnitSlot slot, Location location, bool oneofThreeLowRanks, bool unitInOtherSlot)
        {
            if (slot == null) return TroopInSectorItemContext.UsageType.GeneralInfo;

            if (slot.UserId != null)
            {
                // An occupied slot shows as not free only when ranks are low and the occupant is
                // another user. The current user's own slot always gets UnitInfo.
                if (oneofThreeLowRanks && slot.UserId.Value != AppModel.UserId)
                {
                    return TroopInSectorItemContext.UsageType.NotFreeUnitSlot;
                }

                return TroopInSectorItemContext.UsageType.UnitInfo;
            }
            // When the slot is free, a unit in another slot or a low rank makes it unavailable.
            if (slot.IsFree())
            {
                return unitInOtherSlot || oneofThreeLowRanks
                    ? TroopInSectorItemContext.UsageType.FreeUnitSlotUnavailable
                    : TroopInSectorItemContext.UsageType.FreeUnitSlotAvailable;
            }

            // A slot id missing from static data, or a known slot that is unpaid or already
            // bought, ends as GeneralInfo.
            var unitSlot = StaticData.Current.TowerData.GetUnitSlotById(slot.SlotId);
            if (unitSlot == null) return TroopInSectorItemContext.UsageType.GeneralInfo;
            if (unitSlot.IsPaid() && !slot.Bought)
            {
                // A null result means no location, no price, or no cheaper unbought paid slot in
                // this tower. Any of these gives the locked variant of the paid slot.
                return GetChiperNotBoughtSlot(location, unitSlot.Price) == null
                    ? TroopInSectorItemContext.UsageType.PaidNotBoughtUnitSlotLocked
                    : TroopInSectorItemContext.UsageType.PaidNotBoughtUnitSlot;
            }

            return TroopInSectorItemContext.UsageType.GeneralInfo;
        }

        /// <summary>
        /// Returns the first tower slot whose static info is missing, or that is paid, not bought,
        /// and cheaper in GoldMoney than the given price. With a price of 500 and unbought paid
        /// slots at 300 and 800, the 300 slot is returned. If the 500 slot is the cheapest, the
        /// result is null, because the comparison is strict.
        /// </summary>
        private static TowerUnitSlot GetChiperNotBoughtSlot(Location location, Resources resources)
        {
            if (location == null || resources == null)
            {
                return null;
            }
            return
                location.GameData.TowerData.UnitSlots.FirstOrDefault(
                    s =>
                    {
                        var unitSlot = StaticData.Current.TowerData.GetUnitSlotById(s.SlotId);
                        // A slot with no static info also counts as a match, so it makes the
                        // caller return the unlocked PaidNotBoughtUnitSlot.
                        return unitSlot == null || unitSlot.IsPaid() && !s.Bought && unitSlot.Price.GoldMoney < resources.GoldMoney;
                    });
        }
    }
}
