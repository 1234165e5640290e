/*
 * Splits a group's troops into a regular list and a strategy list, builds per-item params and
 * pushes them into the two context lists. Support-group troops are recognised from the strategies
 * present, keyed by troop type id, and placed after the strategies in the strategy list. Set
 * stores the params and the support-group map in fields. RefreshStrategiesInfo, passed to every
 * item as its support-group callback, reads those fields later, so Set must run before any item
 * raises that callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsKindIdContext : SimpleContext, ISettableContext2<TroopsGroupIdContext.Params>
    {        
        public readonly ContextList<TroopItemContext> RegularTroopsList = new ContextList<TroopItemContext>();

        public readonly ContextList<TroopItemContext> StrategyTroopsList = new ContextList<TroopItemContext>();

        /// <summary>
        /// These parameter lists are replaced on every Set rather than cleared, and they are what
        /// the context lists were last filled from.
        /// </summary>
        public List<TroopItemContext.Params> RegularTroopsParametersList = new List<TroopItemContext.Params>();

        public List<TroopItemContext.Params> StrategyTroopsParametersList = new List<TroopItemContext.Params>();

        public readonly BoolProperty IsVisible = new BoolProperty();

        private TroopsGroupIdContext.Params _paramsData;

        /// <summary>
        /// Maps support-group troop type id to the count present. It is null when the strategies
        /// yield no support-group ids. The same instance is handed to every strategy item built in
        /// one Set.
        /// </summary>
        private Dictionary<int, long> _existantSupportGroupTroops = new Dictionary<int, long>();

        public void Set(UserReadGuard user, TroopsGroupIdContext.Params data)
        {
            // This is stored first because CreateTroopItem reads _paramsData for every item built
            // below.
            _paramsData = data;

            var sotTroopsListRegular = 
                TroopsSortingHelper.FilterTroopsByType(data.Troops, TroopType.Regular);

            var sotTroopsListStrategy =
                TroopsSortingHelper.FilterTroopsByType(data.Troops, TroopType.Strategy);

            // The full troop set is scanned for counts, while only the strategy-filtered set
            // decides which ids count as support groups.
            _existantSupportGroupTroops = 
                GetPresentSupportGroup(data.Troops, sotTroopsListStrategy);

            // Each of the three passes re-classifies every entry with GetTroopType and keeps only
            // the requested type. Support-group items are therefore drawn from the
            // strategy-filtered dictionary, not from the full troop set.
            var strategyParametersList = GetTroopsParametersList(
                    sotTroopsListStrategy, _existantSupportGroupTroops, TroopType.Strategy)
                .ToList();

            var supportGroupParametersList = GetTroopsParametersList(
                    sotTroopsListStrategy,  _existantSupportGroupTroops, TroopType.SupportGroup)
                .ToList();            

            RegularTroopsParametersList = GetTroopsParametersList(
                    sotTroopsListRegular, _existantSupportGroupTroops, TroopType.Regular)
                .ToList();

            ContextListSetterExtensions.Set(RegularTroopsList, user, RegularTroopsParametersList);

            // Strategies come first, followed by their support groups. Within each part, the order
            // follows dictionary enumeration.
            StrategyTroopsParametersList = 
                    strategyParametersList.Concat(supportGroupParametersList).ToList();

            ContextListSetterExtensions.Set(StrategyTroopsList, user, StrategyTroopsParametersList);

            // Visibility is false for both null and empty troop sets.
            IsVisible.Set(data.Troops != null && data.Troops.Count > 0);
        }

        /// <summary>
        /// The strategy params and the send params stay default (empty) structs unless the item is
        /// a strategy, or the usage type is Selectable, respectively.
        /// </summary>
        private TroopItemContext.Params CreateTroopItem(SceneObjectType sot, TroopsCount troopsCount, 
            TroopType troopType, Action onSupportGroupChanged, Dictionary<int, long> supportGroupTroops)
        {
            var parameters = new TroopItemContext.Params
            {
                Sot = sot,
                Count = troopsCount,
                TroopType = troopType,
                OnSupportGroupChanged = onSupportGroupChanged,
                StrategyTroopParams = GetStrategyTroopParams(sot, troopType, supportGroupTroops),
                SendTroopParams = GetSendTroopParams(sot, _paramsData, troopsCount),
                TroopsParams = _paramsData
            };
            return parameters;
        }

        /// <summary>
        /// This is a lazy iterator. The callers materialise it with ToList inside Set, so
        /// _paramsData is already the current value when CreateTroopItem runs.
        /// </summary>
        private IEnumerable<TroopItemContext.Params> GetTroopsParametersList(
            Dictionary<SceneObjectType, TroopsCount> troops, 
            Dictionary<int, long> presentSupportGroupTroops, TroopType requiredType)
        {
            // An empty troop set arrives as null (TroopsFilterHelper.ConvertTroopsList).
            if (troops == null)
                yield break;

            foreach (var kvp in troops)
            {
                var sot = kvp.Key;
                var troopsCount = kvp.Value;

                var troopType = GetTroopType(sot, presentSupportGroupTroops);
                if (troopType != requiredType) continue;
                var parameters = CreateTroopItem(sot, troopsCount, troopType,
                    RefreshStrategiesInfo, presentSupportGroupTroops);
                yield return parameters;
            }            
        }

        /// <summary>
        /// Computes the currently selected support-group pool, then walks the strategy items in
        /// list order. Each strategy claims its existing share for its selected quantity, and the
        /// pool returned by SubstractDictionaries is what the next strategy sees. Earlier
        /// strategies therefore get first claim on shared support troops.
        /// </summary>
        private void RefreshStrategiesInfo()
        {
            if (StrategyTroopsList == null ||
                StrategyTroopsList.Count == 0) return;

            // The read guard is disposed when the refresh ends, so it must not be kept by the item
            // contexts.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var suppTroops = TroopsSendingHelper.GetSelectedSupportGroup(
                    StrategyTroopsList, _existantSupportGroupTroops, _paramsData.GeneralParams.UsageType);

                foreach (var troop in StrategyTroopsList.Where<TroopItemContext>(troop => troop.Type == TroopType.Strategy))
                {
                    var exist = user.Troops.GetStrategyExistingSupportGroup(
                        troop.SceneObjType, suppTroops, troop.SelectableTroop.SelectedQuantity);
                    suppTroops = TroopsSendingHelper.SubstractDictionaries(suppTroops, exist);
                    troop.StrategyTroop.Refresh(user, exist);
                }
            }
        }

        /// <summary>
        /// Returns null when the strategies list no support-group ids. Otherwise it returns a map
        /// of the non-strategy troops whose id is listed. The count falls back from TotalCount to
        /// LooseCount to 0; for example, TotalCount null and LooseCount 3 gives 3.
        /// </summary>
        private static Dictionary<int, long> GetPresentSupportGroup(
            Dictionary<SceneObjectType, TroopsCount> troops, Dictionary<SceneObjectType, TroopsCount> strategyTroops)
        {
            var supportGroupIdList = TroopsSortingHelper.GetStrategySupportGroupTroops(strategyTroops);
            if (supportGroupIdList == null) return null;
            var troopsSupportGroupList = new Dictionary<int, long>();
            foreach (var kvp in troops)
            {
                if (kvp.Key.TroopsInfo.SupportParameters != null) continue;
                var count = kvp.Value.TotalCount ?? (kvp.Value.LooseCount ?? 0);
                if (supportGroupIdList.Contains(kvp.Key.Id))
                {
                    troopsSupportGroupList.Add(kvp.Key.Id, count);
                }
            }
            return troopsSupportGroupList;
        }


        /// <summary>
        /// Send params are filled only for Selectable usage. A missing TotalCount becomes a count
        /// of 0, and LooseCount is not consulted here.
        /// </summary>
        private static SelectableTroopItem.Params GetSendTroopParams(SceneObjectType sot,
            TroopsGroupIdContext.Params data, TroopsCount troopsCount)
        {
            var parameters = new SelectableTroopItem.Params();
            if (data.GeneralParams.UsageType != TroopsUsageType.Selectable) return parameters;
            parameters.SoType = sot;
            parameters.Count = !troopsCount.TotalCount.HasValue ? 0 : troopsCount.TotalCount.Value;
            parameters.MutationType = data.TroopMutationType;
            parameters.TroopsOwnerType = data.GeneralParams.OwnerType;
            parameters.LocationType = data.GeneralParams.TroopsLocationType;
            parameters.OrderId = data.GeneralParams.OrderId;
            parameters.Category = data.GeneralParams.FilterCategory;
            return parameters;
        }
        /// <summary>
        /// Only strategies get a type and the shared support-group map. Every other type gets an
        /// empty struct.
        /// </summary>
        private static StrategyTroopItemContext.Params GetStrategyTroopParams(SceneObjectType sot, TroopType troopType, 
            Dictionary<int, long> supportGroupTroops)
        {
            var parameters = new StrategyTroopItemContext.Params();
            if (troopType != TroopType.Strategy) return parameters;
            parameters.SoType = sot;
            parameters.SupportGroupTroops = supportGroupTroops;
            return parameters;
        }
        /// <summary>
        /// A troop with support parameters is a strategy. Otherwise it is a support group only if
        /// its id is in the present map, and a null map or a null sot yields Regular.
        /// </summary>
        private static TroopType GetTroopType(SceneObjectType sot, Dictionary<int, long> generalSupportGroupList)
        {
            if (sot == null) return TroopType.Regular;
            if (sot.TroopsInfo.SupportParameters != null) return TroopType.Strategy;
            return generalSupportGroupList != null && generalSupportGroupList
                .ContainsKey(sot.Id) ? TroopType.SupportGroup : TroopType.Regular;
        }

        /// <summary>
        /// For Selectable usage the present map is returned unchanged. Any other usage asks
        /// TroopsSendingHelper for the selected subset.
        /// </summary>
        private static Dictionary<int, long> GetSelectedStrategySupportGroup(TroopsUsageType troopsUsageType,
            IEnumerable<TroopItemContext> strategiesAndGroupList, Dictionary<int, long> presentSupportGroupTroops)
        {
            return troopsUsageType != TroopsUsageType.Selectable 
                ? TroopsSendingHelper.GetSelectedSupportGroup(
                    strategiesAndGroupList, presentSupportGroupTroops, troopsUsageType) 
                : presentSupportGroupTroops;
        }
    }
}
