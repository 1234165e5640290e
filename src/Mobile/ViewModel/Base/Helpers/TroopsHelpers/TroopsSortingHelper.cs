/*
 * Static helpers that filter and group troop collections in two shapes: dictionaries keyed by
 * SceneObjectType with TroopsCount values, and dictionaries keyed by integer object id with long
 * counts, which are resolved through StaticData.GetObjectType. A troop type counts as a strategy
 * when its TroopsInfo.SupportParameters is non-null, and the support-related methods use those
 * parameters to find the groups a strategy can hold. Each method returns null when its main input
 * dictionary is null, and otherwise builds a new collection. GetStrategySupportGroups is the only
 * method that changes caller state: it reduces the caller's selected support dictionary through
 * its ref parameter.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    public static class TroopsSortingHelper
    {
        /// <summary>
        /// Возвращает список юнитов по типу группы
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> GetTroopsByGroup(
            Dictionary<SceneObjectType, TroopsCount> troops,
            TroopsGroupTypes groupType)
        {
            if (troops == null)
            {
                return null;
            }

            var result = new Dictionary<SceneObjectType, TroopsCount>();

            foreach (var troop in troops)
            {
                // A troop is kept when its GroupId equals groupType or the value one above it, so
                // a groupType whose integer value is 2 collects GroupIds 2 and 3.
                if ((int)troop.Key.TroopsInfo.GroupId 
                    != (int)groupType && (int)troop.Key.TroopsInfo.GroupId != (int)groupType + 1)
                {
                    continue;
                }

                // Entries that pass the filter are copied; a repeated key would have its counts
                // added with the TroopsCount + operator.
                if (!result.ContainsKey(troop.Key))
                {
                    result.Add(troop.Key, troop.Value);
                }
                else
                {
                    result[troop.Key] += troop.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Возвращает юнитов, отфильтрованных по типу
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> FilterTroopsByType(
            Dictionary<SceneObjectType, TroopsCount> troops, TroopType troopType)
        {
            if (troops == null)
            {
                return null;
            }

            // With TroopType.Strategy every entry passes; any other type keeps only troops whose
            // SupportParameters is null.
            return troops.Where(
                troop => troopType == TroopType.Strategy || troop.Key.TroopsInfo.SupportParameters == null)
                .ToDictionary(troop => troop.Key, troop => troop.Value);
        }

        /// <summary>
        /// Возвращает юнитов - стратегов
        /// </summary>
        public static Dictionary<int, long> GetStrategyTroops(Dictionary<int, long> troopsCount)
        {
            if (troopsCount == null)
            {
                return null;
            }

            var result = new Dictionary<int, long>();

            foreach (var troop in troopsCount)
            {
                // Ids with no static object type are skipped instead of failing.
                var sceneObjectType = StaticData.GetObjectType(troop.Key);
                if (sceneObjectType == null)
                {
                    continue;
                }

                // Only strategies with a positive count are returned, so zero or negative entries
                // are dropped.
                if (sceneObjectType.TroopsInfo.SupportParameters != null && troop.Value > 0)
                {
                    result.Add(troop.Key, troop.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращает саппортов, принадлежащих к выбранным группам
        /// </summary>
        public static Dictionary<int, long> GetAllSelectedSupportGroupTroops(
            Dictionary<int, long> troopsCount, List<int> allSupportGroup)
        {
            if (troopsCount == null)
            {
                return null;
            }

            // Keeps only entries whose troop id appears in allSupportGroup; the values are copied
            // unchanged.
            return troopsCount.Where(t => allSupportGroup.Contains(t.Key))
                .ToDictionary(t => t.Key, t => t.Value);
        }

        /// <summary>
        /// Возвращает список групп, которые относятся к выбранным юнитам (выбор саппортов)
        /// </summary>
        public static List<int> GetSupportGroupTroops(Dictionary<int, long> troopsCount)
        {
            if (troopsCount == null)
            {
                return null;
            }

            var result = new List<int>();

            foreach (var troop in troopsCount)
            {
                var sceneObjectType = StaticData.GetObjectType(troop.Key);
                if (sceneObjectType == null)
                {
                    continue;
                }

                if (sceneObjectType.TroopsInfo.SupportParameters != null)
                {
                    // AddRange does not remove duplicates, so a group supported by two selected
                    // strategies appears twice; GetStrategySupportGroupTroops uses Union instead.
                    result.AddRange(sceneObjectType.TroopsInfo.SupportParameters.GetSupportedGroup(
                        sceneObjectType.TroopsInfo.KindId));
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращает список типа юнита-саппорта, которого можно разместить внутри стратега
        /// </summary>
        public static Dictionary<int, Dictionary<int, long>> GetStrategySupportGroups(
            UserReadGuard user,
            Dictionary<int, long> selectedStrategy, 
            ref Dictionary<int, long> selectedSupportGroup)
        {
            if (selectedStrategy == null || selectedSupportGroup == null)
            {
                return null;
            }

            var result = new Dictionary<int, Dictionary<int, long>>();
            foreach (var strategyCell in selectedStrategy)
            {
                var type = StaticData.GetObjectType(strategyCell.Key);

                if (type == null)
                {
                    continue;
                }

                // For each strategy, the user's troops decide which part of the still-unassigned
                // support fits inside it, given that strategy's count.
                var existingGroup = user.Troops.GetStrategyExistingSupportGroup(
                    type, selectedSupportGroup, strategyCell.Value);
                if (existingGroup == null)
                {
                    continue;
                }

                // The assigned support is subtracted before the next strategy is processed, so
                // dictionary iteration order decides which strategy is filled first. Because the
                // parameter is ref, the caller's dictionary variable ends up holding only the
                // support that no strategy took.
                selectedSupportGroup = TroopsSendingHelper.SubstractDictionaries(
                    selectedSupportGroup, existingGroup);

                // Strategies that received no group are left out of the result.
                result.Add(strategyCell.Key, existingGroup);
            }

            return result;
        }

        /// <summary>
        /// Возвращает список групп саппортов, которые поддерживают переданные стратеги
        /// </summary>
        public static List<int> GetStrategySupportGroupTroops(
            Dictionary<SceneObjectType, TroopsCount> strategyTroops)
        {
            if (strategyTroops == null)
            {
                return null;
            }

            var result = new List<int>();

            foreach (var sceneObjectType in strategyTroops)
            {
                var supportInfo = sceneObjectType.Key.TroopsInfo.SupportParameters;
                if (supportInfo == null)
                {
                    continue;
                }

                // Union removes duplicate groups and keeps them in first-seen order.
                result = result.Union(
                    supportInfo.GetSupportedGroup(
                        sceneObjectType.Key.TroopsInfo.KindId)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Возвращает все юниты одного типа
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> GetTroopsByKindId(
            Dictionary<SceneObjectType, TroopsCount> troops, TroopsKindId kindIdType)
        {
            if (troops == null)
            {
                return null;
            }

            var result = new Dictionary<SceneObjectType, TroopsCount>();

            foreach (var troop in troops)
            {
                // Unlike the group filter, this match is exact: only troops whose KindId equals
                // kindIdType are kept.
                if (troop.Key.TroopsInfo.KindId != kindIdType)
                {
                    continue;
                }

                if (!result.ContainsKey(troop.Key))
                {
                    result.Add(troop.Key, troop.Value);
                }
                else
                {
                    result[troop.Key] += troop.Value;
                }
            }
            return result;
        }
    }
}
