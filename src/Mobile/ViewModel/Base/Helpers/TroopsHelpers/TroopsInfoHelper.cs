namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    using System;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Core.Model.Gameplay.Map;
    using Core.Model.Gameplay.Static;
    using Core.Model.Gameplay.Troops;
    using Core.Model.Gameplay.Units;
    using Core.Model.Gameplay.Locations;
    using Core.Model.Common.Localization;
    using Core.Dependencies.Utility;
    using Core.Model.Common.Collections;
    using Core.Model;
    using Base.Controls;

    /// <summary>
    /// Public class helps to get required data about Troops Info
    /// </summary>
    public static class TroopsInfoHelper
    {
        /// <summary>
        /// Список категорий, при которых в инфе о войсках пользователю давалось дефолтное перемещение
        /// </summary>
        public static readonly TroopsFilterCategories[] GeneralFilterCategories =
        {
            TroopsFilterCategories.AllFriendly,
            TroopsFilterCategories.AllUnitsInEmitter,
            TroopsFilterCategories.AllUnitsInAllianceCity
        };

        /// <summary>
        /// Проверка, что у юнитов корректные категории и владелец и состав можно перемещать
        /// </summary>
        /// <param name="filterCategory">Категория подсквадов</param>
        /// <param name="unitOwnerId">Id владельца</param>
        /// <returns></returns>
        public static bool CheckIfUnitCompoundCanBeChanged(TroopsFilterCategories filterCategory, long? unitOwnerId)
        {
            // None, ThisUserAll and Moving are never changeable. Otherwise the owner must be
            // non-null and non-zero, and either be the current user or the category must be
            // AllyUnit. Because && binds tighter than ||, the zero check appears in both branches.
            return filterCategory != TroopsFilterCategories.None
                   && filterCategory != TroopsFilterCategories.ThisUserAll
                   && filterCategory != TroopsFilterCategories.Moving
                   && unitOwnerId != null
                   && (unitOwnerId != 0 && unitOwnerId == AppModel.UserId
                       || filterCategory == TroopsFilterCategories.AllyUnit && unitOwnerId != 0);
        }

        /// <summary>
        /// Определить возможность отправки юнитов
        /// </summary>
        /// <param name="filterCategory">Категория подсквадов</param>
        /// <param name="unitTargetId">Id цели</param>
        /// <returns>True - если можно отправлять юнитов</returns>
        public static bool GetSendButtonVisibility(TroopsFilterCategories filterCategory, long? unitTargetId)
        {
            // The bunker category always allows sending. Any other category needs a negative
            // target, that is a location; a null target gives false.
            return filterCategory == TroopsFilterCategories.ThisUserInBunker
                   || unitTargetId != null && unitTargetId.Value < 0;
        }

        /// <summary>
        /// Проверяет в Бункере ли уже отображаемый сквад
        /// </summary>
        /// <param name="user">User view model</param>
        public static bool CheckIfBunkerIsEmpty(UserReadGuard user)
        {
            // Only this user's troops in the current sector under the bunker order are counted.
            var units = user.Units.GetUnits(
                UnitFilterTypeId.Troops,
                UnitFilterStateId.InThisSector,
                UnitFilterOwnerId.ThisUser,
                TroopsOrderId.Bunker);

            // True when the bunker holds at least one such unit.
            return units.Count != 0;
        }

        /// <summary>
        /// Проверка пустого подсквада
        /// </summary>
        /// <param name="user">User</param>
        /// <param name="filter">Category</param>
        /// <param name="targetId">Target</param>
        public static bool CheckIsSquadEmpty(UserReadGuard user, TroopsFilterCategories filter, long? targetId)
        {
            // Emitter and city branches return true when units are present. Any other category, or
            // a null target in those branches, falls through to true.
            switch (filter)
            {
                case TroopsFilterCategories.AllUnitsInEmitter:
                case TroopsFilterCategories.AllyUnitInEmitter:
                    if (targetId != null)
                    {
                        return UnitHelper.CheckUserSquadAmountInEmitter(user, targetId.Value);
                    }
                    break;
                case TroopsFilterCategories.AllUnitsInAllianceCity:
                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    if (targetId != null)
                    {
                        // The target id is only checked for null. The count comes from the user's
                        // own alliance city, not from the target.
                        return LocationsHelper.GetAllyTroopsAmount(user.Alliance.City.GetUnits(), true) != 0;
                    }
                    break;
                case TroopsFilterCategories.ThisUserInBunker:
                    return CheckIfBunkerIsEmpty(user);
            }

            return true;
        }

        /// <summary>
        /// Получить TroopsKindId из номера категории (Пехота, механизированные, спецотряд, разведка)
        /// </summary>
        /// <param name="val">Номер категории</param>
        /// <returns>Категория</returns>
        public static TroopsKindId GetKindIdFilterIndex(int val)
        {
            // Переводим индекс с вью в TroopsKindId: радио(0) - разведка, остальные индексы сдвигаются на единицу
            return (TroopsKindId)(val != 0 ? val - 1 : (int) TroopsKindId.Recon);
        }

        /// <summary>
        /// Получить значение видимости панели имени владельца подсквада, сортировки, иконки блокировки
        /// </summary>
        /// <param name="filterCategory">Текущая категория</param>
        /// <returns>True - видимо</returns>
        public static bool GetTroopsInfoHeaderVisibility(TroopsFilterCategories filterCategory)
        {
            return filterCategory == TroopsFilterCategories.ThisUserInBunker
                   || filterCategory == TroopsFilterCategories.AllyUnit
                   || filterCategory == TroopsFilterCategories.AllyUnitInEmitter
                   || filterCategory == TroopsFilterCategories.ThisUserInOtherSector
                   || filterCategory == TroopsFilterCategories.Moving;
        }

        /// <summary>
        /// Получить текст для пустого listview
        /// </summary>
        public static string GetTroopslistEmptyText(TroopsUsageType troopsUsageType, TroopsFilterCategories filterCategories, TroopsKindId[] troopsKindIds)
        {
            // Non-selectable lists take their text from the category alone; the kind filter is
            // ignored.
            if (troopsUsageType != TroopsUsageType.Selectable) { return TroopsLocalizationHelper.GetEmptyListText(filterCategories); }

            // Recon texts apply only when exactly one kind, Recon, is selected. Null, empty or
            // mixed selections use the general texts.
            var isRecon = troopsKindIds != null && troopsKindIds.Length == 1 && troopsKindIds.Contains(TroopsKindId.Recon);

            switch (filterCategories)
            {
                case TroopsFilterCategories.ThisUserInBunker:
                    // These are localization keys, not localized text.
                    // GetBunkerTroopslistEmptyText localizes the same keys itself.
                    return !isRecon ? "forms-troopsSending-noTroopsInBunkerToSend" : "forms-troopsSending-noIntelligenceTroopsInBunkerToSend";
                default:
                    return !isRecon ? "forms-troopsSending-empty" : "forms-commandCenter-no_intelligence";
            }
        }

        /// <summary>
        /// Получить текст для пустого listview в бункере
        /// </summary>
        public static string GetBunkerTroopslistEmptyText(TroopsKindId[] troopsKindIdTypes)
        {
            var isRecon = troopsKindIdTypes != null && troopsKindIdTypes.Length == 1 && troopsKindIdTypes.Contains(TroopsKindId.Recon);
            return !isRecon ? Localizer.Instance.Localize("forms-troopsSending-noTroopsInBunkerToSend") : Localizer.Instance.Localize("forms-troopsSending-noIntelligenceTroopsInBunkerToSend");
        }

        /// <summary>
        /// Проверяет ,что набор юнитов содержит только возможных кандидатов для перемещения (только роботы)
        /// </summary>
        /// <param name="troops">Набор юнитов</param>        
        public static bool CheckTroopsIsOnlyRobots(Troops troops)
        {
            // A null or empty set is never reported as robots only.
            if (troops == null || troops.IsEmpty)
            {
                return false;
            }
            
            foreach (var type in troops.CountByType.Keys)
            {
                var sot = StaticData.GetObjectType(type);
                // Non-troop types are skipped, so they never block the result. Only troops outside
                // the Robots group return false.
                if (sot.IsTroop && sot.TroopsInfo.GroupId != TroopsGroupId.Robots)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Возвращает MapPos для указанного объекта карты
        /// </summary>
        /// <param name="user">Вьюшка пользователя</param>
        /// <param name="mapObjTypeId">тип объекта</param>
        /// <param name="id">id объекта</param>
        public static MapPos GetMapPos(UserReadGuard user, MapObjectTypeId mapObjTypeId, long id)
        {
            switch (mapObjTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    if (id < 0)
                    {
                        // local object
                        var locationNote = AppModel.LocationNotes[Math.Abs(id)];
                        // Location notes are keyed by the positive id. A null note gives a null
                        // position.
                        return locationNote?.MapPos;
                    }
                    else
                    {
                        // user
                        var userNote = AppModel.UserNotes[id];
                        return userNote?.MapPos;
                    }
                case MapObjectTypeId.RaidLocation:
                    var raid = user.Raids[id];
                    return raid?.MapPos;
                // Map object types other than these two have no position here.
                default:
                    return null;
            }
        }
    }
}
