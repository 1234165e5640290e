/*
 * Holds the state of a troop selection form: the sector and bunker troop pools, the current sector
 * and bunker selections, and optional consumption and power limits. Set must run first. It stores
 * the parameters, wires the kind-id filter callbacks, and then either restores a saved selection
 * or clears everything and may auto-select. Selections made here go through CallManualSelection or
 * UpdateSelection. These recompute consumption and power, notify the owner through the stored
 * callbacks, refresh strategy info and recompute each filter's state. The current selection type
 * decides which pool GetAllTroops and GetUnselectedTroops read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class TroopsSelectionContext: SimpleContext
	{
		/// <summary>
		/// Picks the pool used for selection. Set chooses Sector or All, and RefreshTroopsExistence
		/// later derives the type from the two include flags.
		/// </summary>
		public enum TroopsSelectionType
		{
			All,
			Sector,
			Bunker,
			None
		}

		#region public

		/// <summary>
		/// Set assigns this filter context's select and unselect callbacks to this class's methods,
		/// and TrySetKindIdFiltersState writes each filter's selection and existence state.
		/// </summary>
		public readonly TroopsSendingFiltersContext KindIdFilters = new TroopsSendingFiltersContext();
		/// <summary>
		/// Set resets this to null, and GetSectorTroopsPayload lazily creates and stores the
		/// payload on first use.
		/// </summary>
		public TroopsPayload SelectedSectorTroops;
		/// <summary>
		/// Set resets this to null. UpdateSelection recreates it when it is null, and
		/// TroopsSendingHelper.UpdateSelectedTroops reassigns it in CallManualSelection.
		/// </summary>
		public Troops SelectedBunkerTroops = new Troops();
		public readonly BoolProperty IsSectorIncluded = new BoolProperty();
		public readonly BoolProperty IsBunkerIncluded = new BoolProperty();
		/// <summary>
		/// Written at the end of TrySetKindIdFiltersState and read by the click toggles to decide
		/// whether a click selects everything or only clears.
		/// </summary>
		public readonly BoolProperty IsAllSectorSelected = new BoolProperty();
		public readonly BoolProperty IsAllBunkerSelected = new BoolProperty();

		/// <summary>
		/// The sector and bunker pools are taken from Params in Set; _allTroops is their sum,
		/// computed once there.
		/// </summary>
		Dictionary<int, long> _allSectorTroops = new Dictionary<int, long>();
		Dictionary<int, long> _allBunkerTroops = new Dictionary<int, long>();
		Dictionary<int, long> _allTroops = new Dictionary<int, long>();

		#endregion

		#region private

		/// <summary>
		/// Invoked once for each non-empty part passed to CallManualSelection; the flag is true for
		/// the bunker part.
		/// </summary>
		Action<Dictionary<int, long>, bool /* isBunker */> _onManualSelection;
		Action<UserReadGuard, TroopsPayload, Troops, double> _onParametersRefreshRequired;
		Action<UserReadGuard, Dictionary<int, Dictionary<int, long>>, bool> _onStrategyCountChanged;
		/// <summary>
		/// The state passed to Set; later methods read the order, filter settings and mine info
		/// from it.
		/// </summary>
		TroopsSendingContext.State _paramsData;
		bool _isOnlyOptimalSquadRequired;
		bool _requireAutoSelection;
		/// <summary>
		/// True only when the filter list is exactly the single All kind. Only then does reaching
		/// the consumption limit make filters unselectable in TrySetKindIdFiltersState.
		/// </summary>
		bool _isDevidedByKindId;

		TroopsSelectionType _selectionType;
		/// <summary>
		/// Static, so the most recent Set on any instance sets the order that every instance uses
		/// in GetFilteredTroopsCount and TrySetKindIdFiltersState.
		/// </summary>
		static TroopsKindId[] _selectionOrder;
		TroopsSendingContext.FormStates _formState;

		/// <summary>
		/// Recomputed in CallParametersRefresh from all selected troops. A null limit means
		/// consumption is not limited, for example when IgnoreConsumptionLimit is set.
		/// </summary>
		double _selectedTroopsConsumption;
		double? _consumptionLimit;

		/// <summary>
		/// Computed from sector and bunker selections together. The limit is non-null only for the
		/// Bunker order.
		/// </summary>
		double _selectedSectorTroopsPower;
		long? _powerLimit;

		#endregion

		static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public struct Params
		{
			public Dictionary<int, long> AllSectorTroops;
			public Dictionary<int, long> AllbunkerTroops;
			public bool IgnoreConsumptionLimit;
			public bool RequireAutoSelection;
			public bool IsOptimalSquadRequired;

			public TroopsSendingContext.State State;

			public TroopsKindId[] Filters;
			public TroopsKindId[] SelectionOrder;

			public Action<Dictionary<int, long>, bool /* isBunker */> OnManualSelection;
			public Action<UserReadGuard, TroopsPayload, Troops, double> OnParametersRefreshRequired;
			public Action<UserReadGuard, Dictionary<int, Dictionary<int, long>>, bool> OnStrategyCountChanged;
		}

		/// <summary>
		/// Does nothing, not even resetting fields, when the filter settings have no target id.
		/// </summary>
		public void Set(UserReadGuard user, Params data)
		{
			if (!data.State.FilterSettings.TargetId.HasValue)
			{
				Log.Debug("TroopsSelection: Troops selection is impossible - targetId is NULL");
				return;
			}

			_paramsData = data.State;
			// With no mine info the form state is the enum's zero value.
			_formState = data.State.MineInfo == null ? 0 : TroopsSendingHelper.GetFormState(data.State.MineInfo.FormState, data.State.OrderId);

			_selectionType = GetDefaultSelectionType(data.State.OrderId, data.State.Filter.CategoryFilter);
			_selectionOrder = data.SelectionOrder;

			// A null limit disables every consumption check below and in GetKindIdTroopsSelection.
			_consumptionLimit = data.IgnoreConsumptionLimit ? (double?)null : user.Units.GetTroopsLimitConsumption((int)data.State.FilterSettings.TargetId.Value);
			_selectedTroopsConsumption = 0;

			_powerLimit = data.State.OrderId == TroopsOrderId.Bunker ? TroopsHelper.GetMaxAvailableHideTroopsPower(user) : null;
			_selectedSectorTroopsPower = 0;

			_isOnlyOptimalSquadRequired = data.IsOptimalSquadRequired;

			_allSectorTroops = data.AllSectorTroops;
			_allBunkerTroops = data.AllbunkerTroops;
			_allTroops = TroopsSendingHelper.AddTwoDictionaries(data.AllSectorTroops, data.AllbunkerTroops);

			_requireAutoSelection = data.RequireAutoSelection;

			_isDevidedByKindId = data.Filters != null && data.Filters.Length == 1 && data.Filters.Contains(TroopsKindId.All);

			_onManualSelection = data.OnManualSelection;
			_onParametersRefreshRequired = data.OnParametersRefreshRequired;
			_onStrategyCountChanged = data.OnStrategyCountChanged;

			// Both selections are cleared before the filters are wired, so restoring or clearing
			// below starts from empty, and the sector payload is rebuilt with the current order
			// and slot.
			SelectedSectorTroops = null;
			SelectedBunkerTroops = null;

			KindIdFilters.OnSelectTroops = CallKindIdTroopsSelection;
			KindIdFilters.OnUnselectTroops = UnSelectTroops;

			// The filters get the combined pool regardless of the selection type.
			KindIdFilters.Set(data.Filters, _allTroops);

			// The Bunker type is never chosen at start, so the bunker flag is on only for All. The
			// sector flag always starts on.
			IsBunkerIncluded.Set(_selectionType == TroopsSelectionType.All || _selectionType == TroopsSelectionType.Bunker);
			IsSectorIncluded.Set(true);

			// A saved selection is restored when either saved part exists. Otherwise everything is
			// cleared, and auto-selection runs only when a consumption limit exists and
			// auto-selection was requested.
			if (data.State.SelectedSectorTroopsPayload != null || data.State.SelectedBunkerTroops != null)
				SetPreviouslySavedTroopsSelection(user);
			else
			{
				UnSelectAllTroops(user);
				if (_consumptionLimit != null && _requireAutoSelection)
				{
					// The value -1 matches no case in AutoSelectionByOrder, so it falls to the
					// default and selects across all kinds in the selection order.
					var orderId = _isDevidedByKindId ? (TroopsOrderId)(-1) : data.State.OrderId;
					AutoSelectionByOrder(user, orderId);
				}
			}
		}

		static TroopsSelectionType GetDefaultSelectionType(TroopsOrderId orderId, TroopsFilterCategories categories)
		{
			// Bunker functionality restricts the default to the sector pool; otherwise both pools
			// are used.
			return TroopsSendingHelper.IsBunkerFunctionality(orderId, categories) ? TroopsSelectionType.Sector : TroopsSelectionType.All;
		}

		/// <summary>
		/// Returns the pool for the current type; None, or a null pool, yields a new empty
		/// dictionary.
		/// </summary>
		Dictionary<int, long> GetAllTroops()
		{
			Dictionary<int, long> allTroops = null;
			switch (_selectionType)
			{
				case TroopsSelectionType.All:
					allTroops = _allTroops;
					break;
				case TroopsSelectionType.Sector:
					allTroops = _allSectorTroops;
					break;
				case TroopsSelectionType.Bunker:
					allTroops = _allBunkerTroops;
					break;
			}
			if (allTroops == null)
				return new Dictionary<int, long>();

			// When mine info exists and the form is in its second state, the Mother kind's counts
			// from the combined pool are subtracted from the chosen pool.
			var procliamationWasUsed = _paramsData.MineInfo != null && _formState == TroopsSendingContext.FormStates.SecondState;
			if (procliamationWasUsed)
			{
				var motherTroops = TroopsKindIdFiltersHelper.FilterTroopsByKindId(_allTroops.Keys, new[] { TroopsKindId.Mother });
				var motherTroopsCount = TroopsKindIdFiltersHelper.FilterTroopsById(_allTroops, motherTroops.ToList());
				allTroops = TroopsSendingHelper.SubstractDictionaries(allTroops, motherTroopsCount);
			}

			return allTroops;
		}

		/// <summary>
		/// Pool minus selection for the same type; None gives an empty result.
		/// </summary>
		Dictionary<int, long> GetUnselectedTroops()
		{
			switch (_selectionType)
			{
				case TroopsSelectionType.All:
					return TroopsSendingHelper.SubstractDictionaries(_allTroops, GetAllSelectedTroops());
				case TroopsSelectionType.Sector:
					return TroopsSendingHelper.SubstractDictionaries(_allSectorTroops, GetSelectedSectorTroops());
				case TroopsSelectionType.Bunker:
					return TroopsSendingHelper.SubstractDictionaries(_allBunkerTroops, GetSelectedBunkerTroops());
				default:
					return new Dictionary<int, long>();
			}
		}

		Dictionary<int, long> GetAllSelectedTroops()
		{
			return TroopsSendingHelper.AddTwoDictionaries(GetSelectedSectorTroops(), GetSelectedBunkerTroops());
		}

		Dictionary<int, long> GetSelectedSectorTroops()
		{
			// Returns the selection's own dictionary, not a copy.
			if (SelectedSectorTroops != null && SelectedSectorTroops.Troops != null)
				return SelectedSectorTroops.Troops.CountByType ?? new Dictionary<int, long>();

			return new Dictionary<int, long>();
		}

		Dictionary<int, long> GetSelectedBunkerTroops()
		{
			if (SelectedBunkerTroops != null && SelectedBunkerTroops.CountByType != null)
				return SelectedBunkerTroops.CountByType;

			return new Dictionary<int, long>();
		}

		/// <summary>
		/// Returns the stored payload when one exists; otherwise creates an empty one and stores it
		/// in SelectedSectorTroops, so callers always get the field's instance.
		/// </summary>
		TroopsPayload GetSectorTroopsPayload()
		{
			if (SelectedSectorTroops != null)
				return SelectedSectorTroops;

			// The order is Bunker when the owner is the current user and the category is
			// not ThisUserAll. Otherwise the state's order is used.
			SelectedSectorTroops = new TroopsPayload
			{
				Order = _paramsData.FilterSettings.OwnerId == AppModel.UserId &&
						_paramsData.Filter.CategoryFilter != TroopsFilterCategories.ThisUserAll ? TroopsOrderId.Bunker : _paramsData.OrderId,
				SlotId = _paramsData.FilterSettings.TowerUnitSlotId,
				Troops = new Troops { CountByType = new Dictionary<int, long>() },
			};

			return SelectedSectorTroops;
		}

		/// <summary>
		/// Replays the saved counts through CallManualSelection, so the callbacks, limits and
		/// filter states refresh as they would for a user's pick.
		/// </summary>
		void SetPreviouslySavedTroopsSelection(UserReadGuard user)
		{
			var sectorTroopsCount = new Dictionary<int, long>();
			var bunkerTroopsCount = new Dictionary<int, long>();

			if (_paramsData.SelectedSectorTroopsPayload != null && _paramsData.SelectedSectorTroopsPayload.Troops != null && _paramsData.SelectedSectorTroopsPayload.Troops.CountByType != null)
				sectorTroopsCount = _paramsData.SelectedSectorTroopsPayload.Troops.CountByType;

			if (_paramsData.SelectedBunkerTroops != null && _paramsData.SelectedBunkerTroops.CountByType != null)
				bunkerTroopsCount = _paramsData.SelectedBunkerTroops.CountByType;

			CallManualSelection(user, sectorTroopsCount, bunkerTroopsCount);
		}

		/// <summary>
		/// The filter select callback clears that kind first, so the remaining budgets are measured
		/// without the kind's previous selection before it is chosen again.
		/// </summary>
		void CallKindIdTroopsSelection(TroopsKindId kindId = TroopsKindId.All)
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				UnSelectTroops(user, kindId);
				CallKindIdTroopsSelection(user, kindId);
			}
		}

		/// <summary>
		/// Does nothing when the current pool is empty. A null result from GetKindIdTroopsSelection
		/// warns the user about whichever limit exists, and the null selection is still passed on.
		/// </summary>
		void CallKindIdTroopsSelection(UserReadGuard user, TroopsKindId kindId = TroopsKindId.All)
		{
			var allTroops = GetAllTroops();
			if (allTroops == null || !allTroops.Any()) return;
			
			var selection = GetKindIdTroopsSelection(user, allTroops, kindId);
			if (_consumptionLimit != null && selection == null) TroopsSendingHelper.OnConsumptionLimitWasReached(user);
			if (_powerLimit != null && selection == null) TroopsSendingHelper.OnPowerLimitWasReached(user);

			Dictionary<int, long> sectorTroops;
			Dictionary<int, long> bunkerTroops;
			// In the Bunker type the selection is merged against the bunker pool and the first
			// output goes to bunker; otherwise the sector pool and sector output come first.
			switch (_selectionType)
			{
				case TroopsSelectionType.Bunker:
					TroopsSendingHelper.MergeDictionary(selection, _allBunkerTroops, out bunkerTroops, out sectorTroops);
					break;
				default:
					TroopsSendingHelper.MergeDictionary(selection, _allSectorTroops, out sectorTroops, out bunkerTroops);
					break;
			}

			CallManualSelection(user, sectorTroops, bunkerTroops);
		}
		
		/// <summary>
		/// Orders the candidates, then trims them to the remaining consumption budget and then to
		/// the remaining power budget. It returns null when a budget is already negative, when the
		/// trimmed set exceeds it, or when candidates existed but none fit. Example: limit 100 with
		/// 80 selected leaves maxConsumption 20; if no candidate fits within 20, the result is
		/// null. With no limits the ordered candidates are returned, possibly null.
		/// </summary>
		Dictionary<int, long> GetKindIdTroopsSelection(UserReadGuard user, Dictionary<int, long> troops, TroopsKindId kindId = TroopsKindId.All)
		{
			var selectedTroopsCount = GetFilteredTroopsCount(user, kindId, _paramsData.OrderId, troops);

			var hasTroops = selectedTroopsCount != null && selectedTroopsCount.Any();

			bool hasNotEnoughSelectedTroops;
			if (_consumptionLimit != null)
			{
				var maxConsumption = _consumptionLimit.Value - _selectedTroopsConsumption;
				selectedTroopsCount = TroopsKindIdFiltersHelper.GetConsumptionAvailableTroops(user, selectedTroopsCount, maxConsumption, out var newConsumption);

				hasNotEnoughSelectedTroops = selectedTroopsCount == null || !selectedTroopsCount.Any();

				if (maxConsumption < 0 || newConsumption > maxConsumption || (hasTroops && hasNotEnoughSelectedTroops))
					return null;
			}

			if (_powerLimit != null)
			{
				var maxPower = _powerLimit.Value - _selectedSectorTroopsPower;
				selectedTroopsCount = TroopsKindIdFiltersHelper.GetAvailableTroopsByPower(user, selectedTroopsCount, maxPower, out var newPower);
				
				hasNotEnoughSelectedTroops = selectedTroopsCount == null || !selectedTroopsCount.Any();

				if (maxPower < 0 || newPower > maxPower || (hasTroops && hasNotEnoughSelectedTroops))
					return null;
			}

			return selectedTroopsCount;
		}

		/// <summary>
		/// Updates the dictionary in place, or a new one when null. A count of zero or less removes
		/// the entry, so 0 acts as deselection.
		/// </summary>
		static Dictionary<int, long> GetUpdatedTroops(Dictionary<int, long> troops, int troopId, long count)
		{
			if (troops == null)
				troops = new Dictionary<int, long>();

			if (troops.ContainsKey(troopId))
				troops[troopId] = count;
			else
				troops.Add(troopId, count);

			if (count <= 0)
				troops.Remove(troopId);

			return troops;
		}

		/// <summary>
		/// Maps attack-like orders to Attacking, Intelligence to Recon and Reinforcement to
		/// Defensive. Any other order selects across all kinds.
		/// </summary>
		void AutoSelectionByOrder(UserReadGuard user, TroopsOrderId order)
		{
			TroopsKindId kindId;
			switch (order)
			{
				case TroopsOrderId.Attack:
				case TroopsOrderId.Robbery:
				case TroopsOrderId.Occupation:
					kindId = TroopsKindId.Attacking;
					break;
				case TroopsOrderId.Intelligence:
					kindId = TroopsKindId.Recon;
					break;
				case TroopsOrderId.Reinforcement:
					kindId = TroopsKindId.Defensive;
					break;
				default:
					kindId = TroopsKindId.All;
					break;
			}

			CallKindIdTroopsSelection(user, kindId);
		}

		/// <summary>
		/// Returns null for an empty pool, or when a specific kind has no troops. For All, ids are
		/// limited to the kinds in _selectionOrder and sorted by that order. In every case they are
		/// then sorted by group and battle parameter for the order, and the counts are returned in
		/// that id order.
		/// </summary>
		static Dictionary<int, long> GetFilteredTroopsCount(UserReadGuard user, TroopsKindId kindId, TroopsOrderId orderId, Dictionary<int, long> troops)
		{
			if (troops == null || !troops.Any())
				return null;

			var kvpToInt = troops.Select(kvp => kvp.Key).ToList();

			if (kindId != TroopsKindId.All)
			{
				kvpToInt = TroopsKindIdFiltersHelper.FilterTroopsByKindId(kvpToInt, new[] { kindId }).ToList();
				if (!kvpToInt.Any())
					return null;
			}
			else
			{
				kvpToInt = TroopsKindIdFiltersHelper.FilterTroopsByKindId(kvpToInt, _selectionOrder).ToList();
				kvpToInt.Sort(new TroopsKindIdFiltersHelper.CompareTroopsByKindId(_selectionOrder));
			}

			kvpToInt.Sort(new TroopsKindIdFiltersHelper.CompareTroopsByGroupIdAndBattleParametr(user, troops, orderId));

			return TroopsKindIdFiltersHelper.FilterTroopsById(troops, kvpToInt);
		}

		/// <summary>
		/// Sector only gives Sector, bunker only gives Bunker, both give All, and neither gives
		/// None.
		/// </summary>
		static TroopsSelectionType GeTroopsSelectionType(bool isSectorIncluded, bool isBunkerIncluded)
		{
			if (isBunkerIncluded && !isSectorIncluded)
				return TroopsSelectionType.Bunker;

			if (!isBunkerIncluded && isSectorIncluded)
				return TroopsSelectionType.Sector;

			return isBunkerIncluded ? TroopsSelectionType.All : TroopsSelectionType.None;
		}

		/// <summary>
		/// The support-troop count is passed by ref to the sector call and then the bunker call, so
		/// the bunker call may see it as the sector call left it. Each callback fires only for a
		/// non-null result.
		/// </summary>
		void RefreshStrategiesInfo(UserReadGuard user)
		{
			if (_onStrategyCountChanged == null)
			{
				Log.Debug("TroopsSelection: OnStrategyCountChanged has no subscription!");
				return;
			}

			var troops = GetAllSelectedTroops();
			var strategyTroops = TroopsSortingHelper.GetStrategyTroops(troops);
			var supportGroups = TroopsSortingHelper.GetSupportGroupTroops(strategyTroops);
			var supportTroopsCount = TroopsSortingHelper.GetAllSelectedSupportGroupTroops(troops, supportGroups);

			var strategySectorTroops = TroopsSortingHelper.GetStrategyTroops(GetSelectedSectorTroops());
			var strategySupportGroupsBySector = TroopsSortingHelper.GetStrategySupportGroups(user, strategySectorTroops, ref supportTroopsCount);
			if (strategySupportGroupsBySector != null)
				_onStrategyCountChanged.Invoke(user, strategySupportGroupsBySector, false);

			var strategyBunkerTroops = TroopsSortingHelper.GetStrategyTroops(GetSelectedBunkerTroops());
			var strategySupportGroupsByBunker = TroopsSortingHelper.GetStrategySupportGroups(user, strategyBunkerTroops, ref supportTroopsCount);
			if (strategySupportGroupsByBunker != null)
				_onStrategyCountChanged.Invoke(user, strategySupportGroupsByBunker, true);
		}

		/// <summary>
		/// Sets one troop's count in the sector or bunker selection. A positive count switches that
		/// side's include flag on, and a count of zero or less removes the troop. Unlike
		/// CallManualSelection, it does not invoke the manual selection callback.
		/// </summary>
		public void UpdateSelection(UserReadGuard user, int troopId, long count, bool isBunker)
		{
			if (SelectedBunkerTroops == null)
				SelectedBunkerTroops = new Troops();

			if (isBunker)
			{
				SelectedBunkerTroops.CountByType = GetUpdatedTroops(SelectedBunkerTroops.CountByType, troopId, count);
				if (count > 0)
					IsBunkerIncluded.Set(true);
			}
			else
			{
				SelectedSectorTroops = GetSectorTroopsPayload();
				SelectedSectorTroops.Troops.CountByType = GetUpdatedTroops(SelectedSectorTroops.Troops.CountByType, troopId, count);
				if (count > 0)
					IsSectorIncluded.Set(true);
			}

			// The selection type is refreshed first, because CallParametersRefresh and filter
			// state use the pool for that type.
			RefreshTroopsExistence();
			CallParametersRefresh(user);
			RefreshStrategiesInfo(user);
		}

		/// <summary>
		/// Returns without changing the selection when no manual selection callback is set. Null
		/// parts are passed to UpdateSelectedTroops as they are, but callbacks fire only for
		/// non-empty parts.
		/// </summary>
		void CallManualSelection(UserReadGuard user, Dictionary<int, long> sectorTroops, Dictionary<int, long> bunkerTroops)
		{
			if (_onManualSelection == null)
			{
				Log.Debug("TroopsSelection: Manual selection is impossible, because OnManualSelection has no subscribers!");
				return;
			}

			SelectedSectorTroops = GetSectorTroopsPayload();
			SelectedSectorTroops.Troops = TroopsSendingHelper.UpdateSelectedTroops(SelectedSectorTroops.Troops, sectorTroops);
			SelectedBunkerTroops = TroopsSendingHelper.UpdateSelectedTroops(SelectedBunkerTroops, bunkerTroops);

			if (sectorTroops != null && sectorTroops.Count > 0)
				_onManualSelection.Invoke(sectorTroops, false);

			if (bunkerTroops != null && bunkerTroops.Count > 0)
				_onManualSelection.Invoke(bunkerTroops, true);

			CallParametersRefresh(user);
			RefreshStrategiesInfo(user);
		}

		/// <summary>
		/// Consumption and power are stored before TrySetKindIdFiltersState runs, because that
		/// method compares them with the limits.
		/// </summary>
		void CallParametersRefresh(UserReadGuard user)
		{
			var selectedTroops = GetAllSelectedTroops();
			_selectedTroopsConsumption = GetTroopsComsumption(user, selectedTroops);
			_selectedSectorTroopsPower = user.Troops.GetTroopsPower(selectedTroops, true);

			// GetSectorTroopsPayload may create the sector payload here if it is still null.
			_onParametersRefreshRequired?.Invoke(user, GetSectorTroopsPayload(), SelectedBunkerTroops, _selectedTroopsConsumption);
			TrySetKindIdFiltersState(user);
		}

		/// <summary>
		/// The filter unselect callback reads the user with ReadUser, while the select callback
		/// uses ReadUserOrUseCurrent.
		/// </summary>
		void UnSelectTroops(TroopsKindId kindId)
		{
			using (var user = AppModel.ReadUser())
			{
				UnSelectTroops(user, kindId);
			}
		}

		void UnSelectTroops(UserReadGuard user, TroopsKindId kindId)
		{
			// Clearing goes through CallManualSelection, so the same refresh and callbacks run as
			// for a selection.
			CallManualSelection(user, TroopsSendingHelper.GetTroopsByKindId(_allSectorTroops, kindId, true), TroopsSendingHelper.GetTroopsByKindId(_allBunkerTroops, kindId, true));
		}

		void UnSelectAllTroops(UserReadGuard user)
		{
			CallManualSelection(user, TroopsSendingHelper.GetTroopsByKindId(_allSectorTroops, TroopsKindId.All, true), TroopsSendingHelper.GetTroopsByKindId(_allBunkerTroops, TroopsKindId.All, true));
		}

		void UnSelectBunkerTroops(UserReadGuard user)
		{
			CallManualSelection(user, null, TroopsSendingHelper.GetTroopsByKindId(_allBunkerTroops, TroopsKindId.All, true));
		}

		void UnSelectSectorTroops(UserReadGuard user)
		{
			CallManualSelection(user, TroopsSendingHelper.GetTroopsByKindId(_allSectorTroops, TroopsKindId.All, true), null);
		}

		/// <summary>
		/// Recomputes the type from the include flags and refreshes the filters' selection for the
		/// new pool.
		/// </summary>
		void OnChangeSelectionType()
		{
			_selectionType = GeTroopsSelectionType(IsSectorIncluded.Value, IsBunkerIncluded.Value);
			KindIdFilters.RefreshSelection(GetAllTroops());
		}

		#region button actions events
		/// <summary>
		/// The fully-selected flag is read before clearing, because clearing refreshes it. If the
		/// sector was not fully selected, the whole sector pool is then selected; otherwise it
		/// stays cleared.
		/// </summary>
		public void ClickSelectSectorTroops()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var fullySelected = IsAllSectorSelected.Value;
				UnSelectSectorTroops(user);
				if (!fullySelected)
					CallManualSelection(user, _allSectorTroops, null);
			}
		}

		public void ClickSelectBunkerTroops()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var fullySelected = IsAllBunkerSelected.Value;
				UnSelectBunkerTroops(user);
				if (!fullySelected)
					CallManualSelection(user, null, _allBunkerTroops);
			}
		}
		#endregion

		void RefreshTroopsExistence()
		{
			_selectionType = GeTroopsSelectionType(IsSectorIncluded.Value, IsBunkerIncluded.Value);
			KindIdFilters.UpdateTroopsExistence(GetAllTroops());
		}

		/// <summary>
		/// For each filter there are three cases. If none of its kind is selected, it is deselected
		/// and shows whether unselected troops of that kind remain. If all of the pool's troops of
		/// that kind are selected, and either the optimal squad is not required or a limit has
		/// room, it shows the overall selectable state. Otherwise it is deselected when no limit
		/// exists or more troops still fit; when nothing more fits under a limit, it shows the
		/// selectable state.
		/// </summary>
		void TrySetKindIdFiltersState(UserReadGuard user)
		{
			var unselectedTroops = GetUnselectedTroops();

			var selectedSecTroops = GetSelectedSectorTroops();
			var selectedBunkerTroops = GetSelectedBunkerTroops();
			var selectedTroops = TroopsSendingHelper.AddTwoDictionaries(selectedSecTroops, selectedBunkerTroops);

			var allTroops = GetAllTroops();

			// A limit counts as reached when IsGreaterThanZero holds for the selected value minus
			// the limit, so a value equal to the limit does not count as reached.
			var consumptionReached = _consumptionLimit != null && (_selectedTroopsConsumption - _consumptionLimit.Value).IsGreaterThanZero();
			var powerReached = _powerLimit != null && (_selectedSectorTroopsPower - _powerLimit.Value).IsGreaterThanZero();

			// Power reached always blocks selection; consumption reached blocks it only when the
			// filters are split by the single All kind.
			var isNextFilterSelectable = (!_isDevidedByKindId || !consumptionReached) && !powerReached;
			foreach (var filter in KindIdFilters.Filters)
			{
				if (!TroopsKindIdFiltersHelper.CheckIfAnyKindIdTroopsSelected(selectedTroops, filter.KindId))
				{
					var kindUnselectedTroops = TroopsSendingHelper.GetTroopsByKindId(unselectedTroops, filter.KindId, false);
					filter.TroopsExistance.Set(kindUnselectedTroops != null && kindUnselectedTroops.Any());

					filter.SetSelection(false);
					continue;
				}

				var orderId = filter.KindId == TroopsKindId.All ? _selectionOrder : new[] { filter.KindId };
				if (TroopsKindIdFiltersHelper.CheckIfAllKindIdTroopsSelected(allTroops, selectedTroops, orderId) && (!_isOnlyOptimalSquadRequired ||
					(_consumptionLimit != null && !consumptionReached || _powerLimit != null && !powerReached)))
				{
					filter.SetSelection(isNextFilterSelectable);
					continue;
				}

				var unselectedKindTroops = TroopsSendingHelper.GetTroopsByKindId(unselectedTroops, filter.KindId, false);
				var maxAvailableCount = GetKindIdTroopsSelection(user, unselectedKindTroops, filter.KindId);
				filter.SetSelection(_consumptionLimit == null && _powerLimit == null || maxAvailableCount != null ? false : isNextFilterSelectable);
			}

			// These flags drive the toggle in ClickSelectSectorTroops and ClickSelectBunkerTroops.
			IsAllBunkerSelected.Set(TroopsKindIdFiltersHelper.CheckIfAllKindIdTroopsSelected(_allBunkerTroops, selectedBunkerTroops, TroopsKindId.All));
			IsAllSectorSelected.Set(TroopsKindIdFiltersHelper.CheckIfAllKindIdTroopsSelected(_allSectorTroops, selectedSecTroops, TroopsKindId.All));
		}

		static double GetTroopsComsumption(UserReadGuard user, Dictionary<int, long> troopsCount)
		{
			// Uses the absolute Money part of the pure consumption, rounded to two decimals.
			return Math.Round(Math.Abs(user.Troops.GetPureTroopsConsumption(new Troops().AddTroopsSequence(troopsCount)).Money), 2);
		}
	}
}
