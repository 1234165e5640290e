/*
 * Turns troop, caravan and filter state into localization keys for troop lists and moving-unit
 * rows. Each method is a stateless lookup, a switch or conditional chain on an order id, a filter
 * category or fields of a Unit; the only shared data are the two static key arrays.
 * GetUserOrderIdTitle, the four location variants and GetTradingUnitInfoText pass the key through
 * Localizer.Instance before returning. The other methods return the raw key for the caller to
 * localize. Inputs the switches do not cover mostly yield string.Empty, but
 * GetMovingUnitTargetTitle throws instead.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;

namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    public static class TroopsLocalizationHelper
    {
        /// <summary>
        /// Keys for the owner filter choices, read by position: all, mine, ally. Index 0 is the
        /// same 'all' key that TypeFilterStr starts with, and reordering entries changes which
        /// label each position shows.
        /// </summary>
        public static readonly string[] OwnerFilterStr = new string[]
        {
            "forms-troopsInfo-filterAll",
            "forms-troopsInfo-filterMine",
            "forms-troopsInfo-filterAlly"
        };

        /// <summary>
        /// Keys for the unit-type filter choices, read by position: all, attack, defense,
        /// intelligence.
        /// </summary>
        public static readonly string[] TypeFilterStr = new string[]
        {
            "forms-troopsInfo-filterAll",
            "forms-troopsInfo-filterAttack",
            "forms-troopsInfo-filterDefense",
            "forms-troopsInfo-filterIntelligence"
        };

        /// <summary>
        /// Returns the raw key for a moving unit's order. Caravans are checked first, so a unit
        /// with a TradingPayload never reaches the TroopsPayload read below. A unit moving back
        /// with TargetUserId 0 is labelled as reinforcement, and any other returning unit gets the
        /// return key. An outgoing troop unit shows its own order, which needs a non-null
        /// TroopsPayload at that point.
        /// </summary>
        public static string GetMovingUnitOrderIdTitle(Unit unit)
        {
            //caravans
            if (unit.TradingPayload != null)
            {
                // A set StateMovingBack means the caravan is heading back, which switches to the
                // 'returns' key.
                return unit.StateMovingBack == null ? "forms-commandCenter-movingUnits-caravan" : "forms-commandCenter-movingUnits-caravanReturns";
            }
            //returning
            if (unit.StateMovingBack != null && unit.TargetUserId == 0)
            {
                return GetOrderIdTitle(TroopsOrderId.Reinforcement);
            }
            return unit.StateMovingBack == null ? GetOrderIdTitle(unit.TroopsPayload.Order) : "forms-common-troopsOrderIdReturn";
        }

        /// <summary>
        /// Maps each TroopsOrderId to its common raw key. Values not listed fall through to
        /// string.Empty rather than throwing.
        /// </summary>
        public static string GetOrderIdTitle(TroopsOrderId orderId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Reinforcement:
                    return "forms-common-troopsOrderIdReinforcement";
                case TroopsOrderId.Attack:
                    return "forms-common-troopsOrderIdAttack";
                case TroopsOrderId.Robbery:
                    return "forms-common-troopsOrderIdRobbery";
                case TroopsOrderId.Intelligence:
                    return "forms-common-troopsOrderIdIntelligence";
                case TroopsOrderId.Bunker:
                    return "forms-common-troopsOrderIdBunker";
                case TroopsOrderId.Return:
                    return "forms-common-troopsOrderIdReturn";
                case TroopsOrderId.Occupation:
                    return "forms-common-troopsOrderIdOccupation";

            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a localized title for a unit whose target is a user. isCurrentUserTarget flips
        /// the reinforcement and raid keys: true gives the 'from user' key. Intelligence and Bunker
        /// ignore both flags. Orders with no case leave title empty and return string.Empty without
        /// calling the localizer.
        /// </summary>
        public static string GetUserOrderIdTitle(UnitOrderId unitOrderId, bool isCurrentUserOwner, bool isCurrentUserTarget)
        {
            var title = string.Empty;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    title = (!isCurrentUserTarget) ? "forms-commandCenter-movingUnitsReinforcementsToUser" : "forms-commandCenter-movingUnitsReinforcementsFromUser";
                    break;

                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    title = (!isCurrentUserTarget) ? "forms-commandCenter-movingUnitsRaidToUser" : "forms-commandCenter-movingUnitsRaidFromUser";
                    break;

                case UnitOrderId.Intelligence:
                    title = "forms-commandCenter-movingUnitsEspionageToUser";
                    break;

                case UnitOrderId.Bunker:
                    title = "forms-commandCenter-movingUnitsToBunker";
                    break;

                case UnitOrderId.Return:
                    // Return is split three ways. Owner and target both being the current user
                    // means coming out of the bunker. Target only gives the raid key, and any
                    // other combination is a recall.
                    if ((isCurrentUserOwner) && isCurrentUserTarget)
                    {
                        title = "forms-commandCenter-movingUnitsFromBunker";
                    }
                    else if ((!isCurrentUserOwner) && isCurrentUserTarget)
                    {
                        title = "forms-commandCenter-movingUnitsRaidFromUser";
                    }
                    else
                    {
                        title = "forms-commandCenter-movingUnitsRecallFromUser";
                    }
                    break;
            }
            return (title != string.Empty) ? Localizer.Instance.Localize(title) : string.Empty;
        }

        /// <summary>
        /// Returns a localized title for a unit heading to a mine deposit; isDynamicMine selects
        /// the '-dynamicMine' key variant. Orders not listed, Bunker included, return string.Empty
        /// early, so title is always assigned before Localize.
        /// </summary>
        public static string GetMineLocationOrderIdTitle(UnitOrderId unitOrderId, bool isDynamicMine, TroopsOrderId order)
        {
            string title;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    title = (!isDynamicMine) ? "forms-commandCenter-movingUnitsReinforcementsToDeposit" : "forms-commandCenter-movingUnitsReinforcementsToDeposit-dynamicMine";
                    break;

                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    // For robbery and occupation, an Attack order overrides the dynamic flag. For
                    // example, order Attack with isDynamicMine false still yields the dynamic-mine
                    // attack key.
                    title = order != TroopsOrderId.Attack ?
                         (!isDynamicMine) ? "forms-commandCenter-movingUnitsRaidToDeposit" : "forms-commandCenter-movingUnitsRaidToDeposit-dynamicMine"
                        : "forms-commandCenter-movingUnitsRaidToDeposit-dynamicMine-attack";
                    break;

                case UnitOrderId.Intelligence:
                    title = (!isDynamicMine) ? "forms-commandCenter-movingUnitsEspionageToDeposit" : "forms-commandCenter-movingUnitsEspionageToDeposit-dynamicMine";
                    break;

                case UnitOrderId.Return:
                    title = (!isDynamicMine) ? "forms-commandCenter-movingUnitsRecallFromDeposit" : "forms-commandCenter-movingUnitsRecallFromDeposit-dynamicMine";
                    break;

                default:
                    return string.Empty;
            }
            return Localizer.Instance.Localize(title);
        }

        /// <summary>
        /// Returns a localized title for a raid-location target, chosen by order alone; orders not
        /// listed return string.Empty without localizing.
        /// </summary>
        public static string GetRaidLocationOrderIdTitle(UnitOrderId unitOrderId)
        {
            var title = string.Empty;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    title = "forms-commandCenter-movingUnitsReinforcementsToLocation";
                    break;

                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    title = "forms-commandCenter-movingUnitsRaidToLocation";
                    break;

                case UnitOrderId.Intelligence:
                    title = "forms-commandCenter-movingUnitsEspionageToDeposit";
                    break;

                case UnitOrderId.Return:
                    title = "forms-commandCenter-movingUnitsRecallFromLocation";
                    break;
            }
            return (title != string.Empty) ? Localizer.Instance.Localize(title) : string.Empty;
        }

        /// <summary>
        /// Follows the same pattern as GetRaidLocationOrderIdTitle, with emitter keys.
        /// </summary>
        public static string GetEmmiterLocationOrderIdTitle(UnitOrderId unitOrderId)
        {
            var title = string.Empty;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    title = "forms-commandCenter-movingUnitsReinforcementsToEmitter";
                    break;

                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    title = "forms-commandCenter-movingUnitsRaidToEmitter";
                    break;

                case UnitOrderId.Intelligence:
                    title = "forms-commandCenter-movingUnitsEspionageToEmitter";
                    break;

                case UnitOrderId.Return:
                    title = "forms-commandCenter-movingUnitsRecallFromEmitter";
                    break;
            }
            return (title != string.Empty) ? Localizer.Instance.Localize(title) : string.Empty;
        }

        /// <summary>
        /// Follows the same pattern as GetRaidLocationOrderIdTitle, with alliance-city keys.
        /// </summary>
        public static string GetAllianceCityOrderIdTitle(UnitOrderId unitOrderId)
        {
            var title = string.Empty;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    title = "forms-commandCenter-movingUnitsReinforcementsToAllianceCity";
                    break;

                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    title = "forms-commandCenter-movingUnitsRaidToAllianceCity";
                    break;

                case UnitOrderId.Intelligence:
                    title = "forms-commandCenter-movingUnitsEspionageToAllianceCity";
                    break;

                case UnitOrderId.Return:
                    title = "forms-commandCenter-movingUnitsRecallFromAllianceCity";
                    break;
            }
            return (title != string.Empty) ? Localizer.Instance.Localize(title) : string.Empty;
        }

        /// <summary>
        /// Returns the raw key for the empty-list message. A null filter and any category not
        /// listed both give the generic no-troops key, so the result is never empty.
        /// </summary>
        public static string GetEmptyListText(TroopsFilterCategories? filter)
        {
            if (!filter.HasValue)
            {
                return "forms-commandCenter-NoTroops";
            }

            switch (filter.Value)
            {
                case TroopsFilterCategories.ThisUserInBunker:
                    return "forms-troopsSending-noTroopsInBunkerToSend";
                case TroopsFilterCategories.ThisUserAll:
                    return "forms-troopsInfo-thisUserAllTroops-empty";
                case TroopsFilterCategories.AllFriendly:
                    return "forms-troopsInfo-allFriendlyTroopsInSector-empty";
                case TroopsFilterCategories.AllyUnitsAll:
                    return "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
            }
            return "forms-commandCenter-NoTroops";
        }

        /// <summary>
        /// Returns localized caravan direction text. A null unit or a non-caravan unit gives
        /// string.Empty. A returning caravan gets the returning text whatever the owner flag is;
        /// otherwise isCurrUserOwner picks 'to' when true and 'from' when false.
        /// </summary>
        public static string GetTradingUnitInfoText(Unit unit, bool isCurrUserOwner)
        {
            if (unit == null || unit.TradingPayload == null)
            {
                return string.Empty;
            }
            if (unit.StateMovingBack != null)
            {
                return Localizer.Instance.Localize("forms-commandCenter-movingCaravansReturning-from");
            }
            var title = isCurrUserOwner ? "forms-commandCenter-movingCaravans-to" : "forms-commandCenter-movingCaravans-from";
            return Localizer.Instance.Localize(title);
        }

        /// <summary>
        /// Returns the raw key describing where a moving unit goes or comes from. Under
        /// UserOrLocation, a TargetUserId of zero or more is a user target and a negative one is a
        /// location. Ownership is compared with AppModel.UserId, while the isCurrentUser argument
        /// only affects the returning-troops key. Unlike the other lookups, this one throws for an
        /// unknown target type and for a user-targeted unit that has neither payload.
        /// </summary>
        public static string GetMovingUnitTargetTitle(bool isCurrentUser, Unit unit, bool isEmitter)
        {
            switch (unit.TargetTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    if (unit.TargetUserId >= 0)
                    {
                        if (unit.TradingPayload != null)
                        {
                            // An outgoing caravan owned by the current user reads 'to user'.
                            // Returning caravans and caravans owned by others read 'from user'.
                            return unit.StateMovingBack == null && unit.OwnerUserId == AppModel.UserId
                                ? "forms-commandCenter-movingUnits-caravanToUser"
                                : "forms-commandCenter-movingUnitsUnitFromUser";
                        }
                        if (unit.TroopsPayload == null)
                        {
                            throw new Exception("MovingUnit: underfined unit aim");
                        }
                        // This check runs before the order and return state are read, so a foreign
                        // unit aimed at the current user always shows the incoming key, even with
                        // a Return order.
                        if (unit.OwnerUserId != AppModel.UserId && unit.TargetUserId == AppModel.UserId)
                        {
                            return "forms-commandCenter-movingUnitsUnitToCurrentUser";
                        }
                        // Either a Return order or a set StateMovingBack counts as coming back.
                        if (unit.TroopsPayload.Order == TroopsOrderId.Return || unit.StateMovingBack != null)
                        {
                            return isCurrentUser ? "forms-commandCenter-movingUnitsUnitFromBunker" : "forms-commandCenter-movingUnitsUnitFromUser";
                            
                        }
                        return unit.TroopsPayload.Order != TroopsOrderId.Bunker ? "forms-commandCenter-movingUnitsUnitToUser" : "forms-commandCenter-movingUnitsUnitToBunker";
                    }
                    // A negative TargetUserId means a location; isEmitter picks emitter wording
                    // over generic location wording.
                    if (isEmitter)
                    {
                        return unit.StateMovingBack != null ? "forms-commandCenter-movingUnitsUnitFromEmitter" : "forms-commandCenter-movingUnitsUnitToEmitter";
                    }
                    return unit.StateMovingBack != null ? "forms-commandCenter-movingUnitsUnitFromLocation" : "forms-commandCenter-movingUnitsUnitToLocation";

                case MapObjectTypeId.RaidLocation:
                    return unit.StateMovingBack != null ? "forms-commandCenter-movingUnitsUnitFromRaidLocation" : "forms-commandCenter-movingUnitsUnitToRaidLocation";

                default:
                    throw new Exception("Underfined MapObjectType");
            }
        }

        /// <summary>
        /// Returns the raw title key for a troops info panel. For AllyUnit and
        /// ThisUserInOtherSector, a missing or non-negative targetId means a user's sector and a
        /// negative one a location, where isDynamicMine picks the dynamic variant. For example,
        /// targetId -5 with isDynamicMine false gives the troops-in-location key. Moving delegates
        /// to GetMovingUnitOrderIdTitle, but a null unit returns string.Empty, as do categories not
        /// listed.
        /// </summary>
        public static string GetTroopsInfoTitle(TroopsFilterCategories filter, Unit unit, long? targetId, bool isDynamicMine)
        {
            switch (filter)
            {
                case TroopsFilterCategories.AllyUnitInEmitter:
                    return "forms-emitter-unitsTab-reinforcementUnit";

                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    return "forms-allianceCity-unitsTab-reinforcementUnit";

                case TroopsFilterCategories.AllFriendly:
                case TroopsFilterCategories.ThisUserAll:
                case TroopsFilterCategories.AllyUnitsAll:
                    return "forms-commandCenter-inSectorFriendlyTroops";

                case TroopsFilterCategories.AllyUnit:
                    return (!targetId.HasValue || (targetId.HasValue && targetId >= 0))
                        ? "forms-commandCenter-inSectorFriendlyTroops"
                        : (!isDynamicMine)
                        ? "forms-troopsInfo-title-troopsInLocation"
                        : "forms-troopsInfo-title-troopsInDynamicLocation";

                case TroopsFilterCategories.ThisUserInOtherSector:
                    return (!targetId.HasValue || (targetId.HasValue && targetId >= 0))
                        ? "forms-troopsInfo-title-atSector"
                        : !isDynamicMine
                        ? "forms-troopsInfo-title-troopsInLocation"
                        : "forms-troopsInfo-title-troopsInDynamicLocation";

                case TroopsFilterCategories.AllUnitsInEmitter:
                    return "forms-troopsInfo-troopsInEmitter";

                case TroopsFilterCategories.AllUnitsInAllianceCity:
                    return "forms-troopsInfo-troopsInAllianceCity";
                case TroopsFilterCategories.ThisUserInBunker:
                    return "forms-commandCenter-inSectorTroopsInBunker";
                case TroopsFilterCategories.Moving:
                    if (unit != null)
                    {
                        return GetMovingUnitOrderIdTitle(unit);
                    }
                    break;

            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the raw key for a troops group. Each base group and its '2' variant share one
        /// key, and groups not listed give string.Empty.
        /// </summary>
        public static string GetTroopsGroupIdTitle(Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry:
                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry2:
                    return "forms-common-troopsGroupIdInfantry";

                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Armoured:
                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Armoured2:
                    return "forms-common-troopsOrderIdArmoured";

                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Artillery:
                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Artillery2:
                    return "forms-common-troopsOrderIdArtillery";

                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Aerospace:
                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Aerospace2:
                    return "forms-common-troopsOrderIdAerospace";

                case Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Robots:
                    return "forms-common-troopsOrderIdRobots";
            }
            return string.Empty;
        }
    }
}
