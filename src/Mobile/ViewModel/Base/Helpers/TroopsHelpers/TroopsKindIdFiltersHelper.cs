/*
 * Static helpers that inspect and trim troop selections held as dictionaries from scene object
 * type id to unit count, looking each id up through StaticData to read its kind, group and level
 * data. The predicate methods answer whether a selection contains troops of given kinds, consists
 * only of them, or matches another selection for them. The two attack checks build on those
 * predicates and open warning dialogs. The budget methods copy a selection into a new dictionary,
 * admitting units until a consumption or power limit is reached. Two comparers order type ids for
 * sorting, and no method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Dependencies.Utility;

using MathHelper = Assets.Core.Views.Base.Common.Misc.MathHelper;

namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
    /// <summary>
    /// Общий класс для фильтров по kindId подразделения
    /// </summary>
    public static class TroopsKindIdFiltersHelper
    {
        public static bool CheckToopsTypeExistance(Dictionary<int, long> troops, TroopsKindId troopsKindId)
        {
            // A null or empty selection never contains anything, whatever kind is asked for.
            if (troops == null || troops.Count == 0)
                return false;

            // With TroopsKindId.All the first entry satisfies Any before StaticData is consulted,
            // so any non-empty dictionary yields true.
            return troops.Any(t => troopsKindId == TroopsKindId.All || StaticData.GetObjectType(t.Key).TroopsInfo.KindId == troopsKindId);
        }

        /// <summary>
        /// Проверка, есть ли среди войск войска с данным kindId.
        /// </summary>
        private static bool CheckSelectedTroopsKind(Dictionary<int, long> troops, TroopsKindId kindId)
        {
            if (troops == null || troops.Count == 0)
                return false;

            // Only the kind is checked; an entry whose count is zero still counts as present.
            return troops.Any(t => StaticData.GetObjectType(t.Key).TroopsInfo.KindId == kindId);
        }


        /// <summary>
        /// Проверка, что пользователь выбрал войска провести разведку объекта
        /// </summary>
        private static bool CheckSelectedTroopsKindForRecon(Dictionary<int, long> troops)
        {
            if (troops == null || troops.Count == 0)
                return false;

            // All rather than Any: a selection mixing recon with any other kind gives false, so
            // only pure recon selections pass.
            return troops.All(t => StaticData.GetObjectType(t.Key).TroopsInfo.KindId == TroopsKindId.Recon);
        }


        /// <summary>
        /// Метод проверяет, что в словаре войск пользователя troops встречается хоть один объект
        /// уровня TroopsKindId troopsKindId
        /// </summary>
        /// <param name="selectedTroopsCount">Выбранные юнтиы</param>
        /// <param name="troopsKindId">Тип юнита</param>
        public static bool CheckIfAnyKindIdTroopsSelected(Dictionary<int, long> selectedTroopsCount, TroopsKindId troopsKindId)
        {
            // An empty dictionary skips the loop and also yields false.
            if (selectedTroopsCount == null)
                return false;

            foreach (var troop in selectedTroopsCount)
            {
                // Ids unknown to StaticData are skipped here instead of failing the whole check.
                var sot = StaticData.GetObjectType(troop.Key);
                if (sot == null)
                    continue;

                // Counts are not inspected, so an entry with count zero still makes the result
                // true.
                if (troopsKindId == TroopsKindId.All || sot.TroopsInfo.KindId == troopsKindId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Метод, проверяющий выбраны ли пользователи юниты для структуры troopsKindId
        /// т.е. при выбранном фильтре (Attack), войска с kindId = Attack в обоих словарях совпадают
        /// </summary>
        /// <param name="generalTroopsCount">Выбранные в окне</param>
        /// <param name="selectedTroopsCount">Выбранные в фильтре</param>
        /// <param name="troopsKindId">kindId юнита</param>
        public static bool CheckIfAllKindIdTroopsSelected(Dictionary<int, long> generalTroopsCount, Dictionary<int, long> selectedTroopsCount, TroopsKindId troopsKindId)
        {
            // Wraps the single kind in an array so both overloads share one matching rule.
            return CheckIfAllKindIdTroopsSelected(generalTroopsCount, selectedTroopsCount, new [] { troopsKindId });
        }

        /// <summary>
        /// Метод, проверяющий выбраны ли пользователи юниты
        /// для NonStructure, например, т.е. при выбранном фильтре (Attack, Transport),
        /// войска с kindId = Attack || kindId = Transpor в обоих словарях совпадают
        /// </summary>
        /// <param name="generalTroopsCount">Выбранные в окне</param>
        /// <param name="selectedTroopsCount">Выбранные в фильтре</param>
        /// <param name="troopsKindIds">Массив kindId-ов юнита</param>
        public static bool CheckIfAllKindIdTroopsSelected(Dictionary<int, long> generalTroopsCount, Dictionary<int, long> selectedTroopsCount, TroopsKindId[] troopsKindIds)
        {
            // Only the entries of generalTroopsCount that pass the kind filter must match; extra
            // entries in selectedTroopsCount are ignored. Example: general {1: 5 Attack, 2: 3
            // Defensive}, selected {1: 5}, filter Attack gives true; selected {1: 4} gives false.
            if (generalTroopsCount == null || selectedTroopsCount == null)
                return false;

            foreach (var generalItem in generalTroopsCount)
            {
                var sot = StaticData.GetObjectType(generalItem.Key);
                // An All entry anywhere in the array disables the kind filter, so every known id
                // must match.
                if (sot == null || !troopsKindIds.Contains(TroopsKindId.All) && !troopsKindIds.Contains(sot.TroopsInfo.KindId))
                    continue;

                // The count must match exactly; a missing key counts as a mismatch.
                if (!selectedTroopsCount.ContainsKey(generalItem.Key) || selectedTroopsCount[generalItem.Key] != generalItem.Value)
                    return false;
            }

            // Reached also when no entry passed the filter, so an empty or non-matching general
            // selection counts as fully selected.
            return true;
        }


        /// <summary>
        /// Keeps the incoming order of ids, dropping those whose kind is not listed.
        /// </summary>
        public static IEnumerable<int> FilterTroopsByKindId(IEnumerable<int> orderedTroops, TroopsKindId[] kindIds)
        {
            // With All in the list the same sequence is handed back unfiltered.
            if (kindIds != null && kindIds.Contains(TroopsKindId.All))
                return orderedTroops;

            // Where is deferred, so the StaticData lookups run only when the caller enumerates the
            // result, and run again on each enumeration.
            return orderedTroops.Where(id =>
                                       {
                                           var sot = StaticData.GetObjectType(id);
                                           // Ids unknown to StaticData are dropped.
                                           return sot != null && kindIds.Contains(sot.TroopsInfo.KindId);
                                       });
        }

        /// <summary>
        /// Returns true when sending may go ahead at once. Returns false after opening a
        /// confirmation dialog; the caller is expected to stop, and onOkAction then runs only if
        /// the player presses Ok.
        /// </summary>
        public static bool CheckDefenceSelectionForAttack(UserReadGuard user, TroopsPayload sectorTroops, Troops bunkerTroops, Action onOkAction)
        {
            // Either source may be absent; the null dictionaries are then treated as containing no
            // defensive troops.
            var sectorTroopTypeList = sectorTroops?.Troops != null ? sectorTroops.Troops.CountByType : null;
            var bunkerTroopTypeList = bunkerTroops != null ? bunkerTroops.CountByType : null;

            bool isAnyDeffenceSelected = CheckSelectedTroopsKind(sectorTroopTypeList, TroopsKindId.Defensive) ||
                                            CheckSelectedTroopsKind(bunkerTroopTypeList, TroopsKindId.Defensive);

            //если защитные войска не выбраны или уровень >= 20
            if (isAnyDeffenceSelected == false || user.Experience.Level >= 20)
                return true;

            // The dialog is asynchronous: this method returns false before the player answers, so
            // the continuation must live in onOkAction.
            Assets.Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-warningMessage-deffenceTroopsToAttack"),
                                                DialogResult.Ok | DialogResult.Cancel, false,
                                                res =>
                                                {
                                                    if (res == DialogResult.Ok)
                                                        onOkAction();
                                                },
                                                buttonColor: ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// Returns true unless the sector and bunker troops together are made up only of recon
        /// troops; in that case an informational dialog is shown and false is returned, with no
        /// continuation.
        /// </summary>
        public static bool CheckReconSelectionForAttack(TroopsPayload sectorTroops, Troops bunkerTroops)
        {
            var sectorTroopTypeList = sectorTroops?.Troops != null ? sectorTroops.Troops.CountByType : null;
            var bunkerTroopTypeList = bunkerTroops != null ? bunkerTroops.CountByType : null;

            // Counts of the same type from both sources are summed, so the recon check sees the
            // whole force being sent.
            var concatedTroopTypeList = EnumerableUtility.ConcatDictionaries(sectorTroopTypeList, bunkerTroopTypeList,
                                                                             (first, second) => first + second);


            // A null or empty merged dictionary passes, as CheckSelectedTroopsKindForRecon returns
            // false for it.
            if (!CheckSelectedTroopsKindForRecon(concatedTroopTypeList))
                return true;

            Assets.Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-warningMessage-reconTroopsToAttack"),
                                                DialogResult.Ok, true, buttonColor: ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// Builds a new dictionary in the order of troopsIdList, taking counts from orderedTroops;
        /// ids absent from orderedTroops are left out.
        /// </summary>
        public static Dictionary<int, long> FilterTroopsById(Dictionary<int, long> orderedTroops, List<int> troopsIdList)
        {
            if (orderedTroops == null || troopsIdList == null)
                return null;

            Dictionary<int, long> filteredTroops = new Dictionary<int, long>();

            foreach (int sotId in troopsIdList)
            {
                //Если sotId есть в выбранных юнитах sector'a
                if (!orderedTroops.ContainsKey(sotId))
                    continue;

                long sectorCountByID = orderedTroops[sotId];

                // A repeated id in troopsIdList adds its count again. Example: orderedTroops {5:
                // 10} and list [5, 5] give {5: 20}.
                if (filteredTroops.ContainsKey(sotId))
                {
                    filteredTroops[sotId] += sectorCountByID;
                }
                else
                {
                    filteredTroops.Add(sotId, sectorCountByID);
                }
            }

            return filteredTroops;
        }

        /// <summary>
        /// Walks the selection in dictionary enumeration order, taking whole types while the
        /// running consumption stays within maxLimit and a partial count of the first type that
        /// would exceed it. selectedConsumption reports the total actually admitted.
        /// </summary>
        public static Dictionary<int, long> GetConsumptionAvailableTroops(UserReadGuard user, Dictionary<int, long> orderedTroops, double maxLimit, out double selectedConsumption)
        {
            Dictionary<int, long> availableTroops = new Dictionary<int, long>();
            selectedConsumption = 0;

            // A zero limit admits nothing and leaves selectedConsumption at zero.
            if (MathHelper.IsZero(maxLimit) || orderedTroops == null)
                return availableTroops;

            foreach (var troop in orderedTroops)
            {
                var sot = StaticData.GetObjectType(troop.Key);
                long count = troop.Value;
                double consumption = GetConsumptionDouble(user, new Troops(sot.Id, (int)count));

                // Consumption values are already non-negative from GetConsumptionDouble, so the
                // sum is compared directly against the limit.
                double sumConsumption = Math.Abs(selectedConsumption + consumption);

                // Example: limit 100, 80 already admitted, 10 units consuming 30. The sum 110
                // exceeds 100, per-unit cost is 3.00, overhead is 10, and (30 - 10) / 3 = 6.67
                // floors to 6 units.
                if (sumConsumption > maxLimit)
                {
                    // Per-unit cost is rounded to two decimals, matching the rounding of
                    // GetConsumptionDouble.
                    double currentConsumption = Math.Round(consumption / count, 2);
                    double consumptionOverhead = sumConsumption - maxLimit;
                    double availableCountDouble = (Math.Abs(consumption) - consumptionOverhead) / Math.Abs(currentConsumption);
                    long availableCount = (long)Math.Floor(availableCountDouble);
                    // A type that does not fit at all is skipped, and later, cheaper types are
                    // still tried against the remaining budget.
                    if (availableCount <= 0)
                        continue;

                    if (!availableTroops.ContainsKey(troop.Key))
                        availableTroops[troop.Key] = availableCount;
                    else
                        availableTroops[troop.Key] += availableCount;

                    // The admitted consumption is recomputed for the reduced count instead of
                    // multiplying the per-unit cost, so rounding follows the user's consumption
                    // rules. In the example this adds the cost of 6 units, about 18, for a total
                    // near 98.
                    selectedConsumption += GetConsumptionDouble(user, new Troops(sot.Id, (int)availableCount));
                }
                else
                {
                    // Zero or negative counts are not admitted and add nothing to the total.
                    if (count <= 0)
                        continue;

                    selectedConsumption += consumption;
                    if (!availableTroops.ContainsKey(troop.Key))
                        availableTroops[troop.Key] = count;
                    else
                        availableTroops[troop.Key] += count;
                }
            }

            return availableTroops;
        }


        /// <summary>
        /// Takes the absolute money component of the pure consumption for the given troops, rounded
        /// to two decimals, so the callers always compare non-negative amounts.
        /// </summary>
        private static double GetConsumptionDouble(UserReadGuard user, Troops troops)
        {
            return Math.Round(Math.Abs(user.Troops.GetPureTroopsConsumption(troops).Money), 2);
        }


        /// <summary>
        /// Applies the same budget walk as GetConsumptionAvailableTroops, but with troop power from
        /// the user instead of consumption.
        /// </summary>
        public static Dictionary<int, long> GetAvailableTroopsByPower(UserReadGuard user, 
                                                                      Dictionary<int, long> orderedTroops, double maxLimit,
                                                                      out double selectedPower)
        {
            Dictionary<int, long> availableTroops = new Dictionary<int, long>();
            selectedPower = 0;

            if (MathHelper.IsZero(maxLimit) || orderedTroops == null)
                return availableTroops;

            foreach (var troop in orderedTroops)
            {
                var sot = StaticData.GetObjectType(troop.Key);
                long count = troop.Value;

                // Power is per unit, so the whole entry's power is that value times the count.
                var currentPower = user.Troops.GetTroopPower(sot.TroopsInfo.KindId, sot.Id, false);
                var currentAllPower = currentPower * count;

                double sumPower = Math.Abs(selectedPower + currentAllPower);

                // Example: limit 50, 40 already admitted, 5 units of power 4. The sum 60 exceeds
                // 50, overhead is 10, and (20 - 10) / 4 = 2.5 floors to 2 units, raising
                // selectedPower to 48.
                if (sumPower > maxLimit)
                {
                    double powerOverhead = sumPower - maxLimit;
                    double availableCountDouble = (Math.Abs(currentAllPower) - powerOverhead) / Math.Abs(currentPower);
                    long availableCount = (long)Math.Floor(availableCountDouble);
                    if (availableCount <= 0)
                        continue;

                    if (!availableTroops.ContainsKey(troop.Key))
                        availableTroops[troop.Key] = availableCount;
                    else
                        availableTroops[troop.Key] += availableCount;

                    selectedPower += currentPower * availableCount;
                }
                else
                {
                    if (count <= 0)
                        continue;


                    selectedPower += currentAllPower;

                    if (!availableTroops.ContainsKey(troop.Key))
                        availableTroops[troop.Key] = count;
                    else
                        availableTroops[troop.Key] += count;
                }
            }

            return availableTroops;
        }

        /// <summary>
        /// Gives the sort key for one type: level-1 attack for offensive orders (Attack, Robbery,
        /// Occupation, Bunker), top level-1 defence for Reinforcement, and 0 for any other order, a
        /// null type or missing level-1 data.
        /// </summary>
        private static double GetBattleParameter(UserReadGuard user, TroopsOrderId orderId, SceneObjectType sot, Dictionary<int, long> troops)
        {
            if (sot == null)
                return 0;

            var troopLvlInfo = sot.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
            if (troopLvlInfo == null)
                return 0;

            double currentParam = 0;

            switch (orderId)
            {
                case TroopsOrderId.Attack:
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                case TroopsOrderId.Bunker:
                    currentParam += troopLvlInfo.BattleParameters.Attack;
                    break;
                case TroopsOrderId.Reinforcement:
                    currentParam += troopLvlInfo.BattleParameters.GetTopDefence();
                    break;                
            }
            return currentParam;
        }

        /// <summary>
        /// Copies the entries of allTroops whose ids appear in allSupportGroup, keeping their
        /// counts; returns null when either input is null.
        /// </summary>
        private static Dictionary<int, long> GetExistingStrategySupportGroup(List<int> allSupportGroup, Dictionary<int, long> allTroops)
        {
            if (allTroops == null || allSupportGroup == null)
                return null;

            Dictionary<int, long> existingGroup = new Dictionary<int, long>();

            foreach (var troop in allTroops)
            {
                if (allSupportGroup.Contains(troop.Key)) //есть в в группе
                    existingGroup.Add(troop.Key, troop.Value);
            }

            return existingGroup;
        }

        /// <summary>
        /// Comparer for sorting type ids. The user, troop counts and order id are captured once so
        /// each comparison uses the same context.
        /// </summary>
        public class CompareTroopsByGroupIdAndBattleParametr : IComparer<int>
        {
            readonly UserReadGuard _user;
            readonly Dictionary<int, long> _troops;
            readonly TroopsOrderId _orderId;

            public CompareTroopsByGroupIdAndBattleParametr(UserReadGuard user, Dictionary<int, long> troops, TroopsOrderId orderId)
            {
                _user = user;
                _troops = troops;
                _orderId = orderId;
            }
            /// <summary>
            /// Higher battle parameter sorts first. Ties
            /// fall back to higher group id first, then higher sot id first.
            /// </summary>
            public int Compare(int firstSotId, int secondSotId)
            {
                var sot = StaticData.GetObjectType(firstSotId);
                var sot2 = StaticData.GetObjectType(secondSotId);

                // Both parameters come from level-1 data, so the user's troop levels do not change
                // the order.
                double firstBattleParameter = GetBattleParameter(_user, _orderId, sot, _troops);
                double secondBattleParameter = GetBattleParameter(_user, _orderId, sot2, _troops);

                // Reversed operands give the descending order, for example attack 12 sorts before
                // attack 8.
                var battleResult = secondBattleParameter.CompareTo(firstBattleParameter);
                if (battleResult != 0)
                    return battleResult;

                var indGroup = (int)sot.TroopsInfo.GroupId;
                var ind2Group = (int)sot2.TroopsInfo.GroupId;

                var result = ind2Group - indGroup;

                if (result != 0)
                    return result;

                return secondSotId - firstSotId;
            }
        }

        /// <summary>
        /// Orders type ids by the position of their kind in _kindIds, a higher position first.
        /// Example: with [Attack, Defensive], Defensive types come before Attack types.
        /// </summary>
        public class CompareTroopsByKindId : IComparer<int>
        {
            readonly TroopsKindId[] _kindIds;

            public CompareTroopsByKindId(TroopsKindId[] kindIds)
            {
                _kindIds = kindIds;
            }

            public int Compare(int firstSotId, int secondSotId)
            {
                // A null list makes every pair equal, leaving order to the sort algorithm.
                if (_kindIds == null)
                    return 0;

                var sot = StaticData.GetObjectType(firstSotId);
                var sot2 = StaticData.GetObjectType(secondSotId);
                var kindId1 = sot.TroopsInfo.KindId;
                var kindId2 = sot2.TroopsInfo.KindId;
                
                // Kinds not in the list get -1, so they sort after every listed kind.
                var firstIndex = !_kindIds.Contains(kindId1) ? -1 : _kindIds.IndexOf(kindId1);
                var secondIndex = !_kindIds.Contains(kindId2) ? -1 : _kindIds.IndexOf(kindId2);

                // Returning 1 here puts the first id after the second, which gives the descending
                // order by index.
                if (secondIndex > firstIndex)
                    return 1;

                if (secondIndex < firstIndex)
                    return  -1;

                return 0;
            }
        }

    }
}
