/*
 * Builds the view model for a troop list grouped by troop group, with a context per group and a
 * flattened list of per-troop items. Both simpler Set overloads turn their input into a map from
 * scene object type to TroopsCount and end in the virtual Set. That Set normalises the kind
 * filter, drops troops of other kinds, fills TroopsGroupsList, then reads the per-troop parameters
 * back out of those group contexts to fill TroopsList. TroopsList therefore depends on
 * TroopsGroupsList being set first. Subclasses can change empty text, header text and mutation
 * type through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class TroopsCount
	{
		public long? LooseCount;
		public long? TotalCount;

		public TroopsCount() { }
		/// <summary>
		/// A missing count counts as zero, so the result always has both values; for example,
		/// {Loose null, Total 5} + {Loose 3, Total null} gives {3, 5}.
		/// </summary>
		public static TroopsCount operator +(TroopsCount a, TroopsCount b)
		{
			var result = new TroopsCount();
			result.LooseCount = (a.LooseCount.HasValue ? a.LooseCount.Value : 0) + (b.LooseCount.HasValue ? b.LooseCount.Value : 0);
			result.TotalCount = (a.TotalCount.HasValue ? a.TotalCount.Value : 0) + (b.TotalCount.HasValue ? b.TotalCount.Value : 0);
			return result;
		}
	}

	public class TroopsContext: RefreshableContext
	{
		public struct Params
		{
			public UserRef<Location> EmitterRef;
			public TroopsKindId[] KindIdTypes;
			public TroopsUsageType UsageType;
			public TroopsOwnerType OwnerType;
			public TroopsLocationType TroopsLocationType;
			public TroopsFilterCategories FilterCategory;
			public TroopsOrderId OrderId;
			public bool AscendingSorting;
			public Action<UserReadGuard, int, long, bool> OnChangeCountAction;
			public Action<UserReadGuard, int> OnChangeSelectionAction;
		}

		public readonly ContextList<TroopsGroupIdContext> TroopsGroupsList = new ContextList<TroopsGroupIdContext>();
		public readonly ContextList<TroopItemContext> TroopsList = new ContextList<TroopItemContext>();
		public readonly StringProperty EmptyText = new StringProperty();
		public readonly BoolProperty IsEmpty = new BoolProperty();

		public void Set(UserReadGuard user, Troops total, TroopsFilterCategories categories, TroopsOwnerType ownerType)
		{
			var param = new Params();
			param.FilterCategory = categories;
			param.OwnerType = ownerType;

			// A null total becomes a null dictionary, which the next overload replaces with an
			// empty one.
			Set(user, total != null ? total.CountByType : null, param);
		}

		public void Set(UserReadGuard user, Dictionary<int, long> troops,
						Params data)
		{
			troops = troops ?? new Dictionary<int, long>();
			var convertedTroops = TroopsFilterHelper.ConvertTroopsList(troops, null, false);

			Set(user, convertedTroops, data);
		}

		public virtual void Set(UserReadGuard user, Dictionary<SceneObjectType, TroopsCount> troops, Params data)
		{
			// Params is a struct, so this normalised kind list lives only in this call's copy. It
			// is passed on through GeneralParams and GetEmptyText.
			data.KindIdTypes = ValidateKindIdTypes(data.KindIdTypes);
			troops = FilterTroopsByRequiredKindId(troops, data.KindIdTypes);
			
			var troopsGroupIdParams = GetTroopsGroupParamsList(user, troops, data);
			// Groups come in descending power order, so ascending sorting simply reverses them.
			if (data.AscendingSorting) {troopsGroupIdParams = troopsGroupIdParams.Reverse();}
			TroopsGroupsList.Set(user, troopsGroupIdParams);

			var troopsParams = GetTroopsParamsWithUiSettings(user, GetTroopsParametersList(), data).ToList();
			TroopsList.Set(user, troopsParams);

			SetTroopsCallbacks(TroopsList, data.OnChangeCountAction, data.OnChangeSelectionAction);
			// The null check covers callers that pass a null map straight to this overload,
			// because filtering returns null for null.
			IsEmpty.Set(troops == null || !troops.Any());
			EmptyText.Set(GetEmptyText(data));
		}

		protected virtual string GetEmptyText(Params data)
		{
			switch (data.TroopsLocationType)
			{
				case TroopsLocationType.Sector:
					var emptyText = TroopsInfoHelper.GetTroopslistEmptyText(data.UsageType, data.FilterCategory, data.KindIdTypes);
					// The helper returns a localisation key; an empty key gives empty text instead
					// of a lookup.
					return !string.IsNullOrEmpty(emptyText) ? Localizer.Instance.Localize(emptyText) : string.Empty;
				
				case TroopsLocationType.Bunker:
					// Unlike the sector case, this result is returned without localisation.
					return TroopsInfoHelper.GetBunkerTroopslistEmptyText(data.KindIdTypes);
				
				case TroopsLocationType.EmitterConversion:
					return Localizer.Instance.Localize("forms-emitter-convertionTab-noTroopsDescription");

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The base version uses only the location type; the emitter and group id are there for
		/// overrides.
		/// </summary>
		protected virtual string GetHeaderText(UserReadGuard user, TroopsLocationType locationType, Location emitter = null, TroopsGroupId? groupId = null)
		{
			switch (locationType)
			{
				case TroopsLocationType.Sector:
					return Localizer.Instance.Localize("forms-troopsSending-troopsInSectorTitle");
				case TroopsLocationType.Bunker:
					return Localizer.Instance.Localize("forms-troopsSending-troopsInBunker");
				default:
					return string.Empty;
			}
		}

		protected virtual TroopMutationType GetTroopMutationType(UserReadGuard user, Location emitter, TroopsGroupId groupId)
		{
			return TroopMutationType.None;
		}

		protected static TroopsKindId[] ValidateKindIdTypes(TroopsKindId[] types)
		{
			// A null list, or one containing All, expands to every concrete kind except All; for
			// example, {Attacking, All} becomes every kind other than All.
			if (types == null || types.Contains(TroopsKindId.All))
				return ((TroopsKindId[])Enum.GetValues(typeof(TroopsKindId))).Where(t => t != TroopsKindId.All).ToArray();
			return types;
		}

		protected static Dictionary<SceneObjectType, TroopsCount> FilterTroopsByRequiredKindId(Dictionary<SceneObjectType, TroopsCount> troops, TroopsKindId[] types)
		{
			if (troops == null) return null;
			// Rebuilds the dictionary keeping only types whose kind is in the list, with their
			// original counts.
			return troops
				.Where(troop => types.Contains(troop.Key.TroopsInfo.KindId))
				.Select(troop => troop.Key).ToDictionary(troop => troop, troop => troops[troop]);
		}

		public void SelectCustomTroops(Dictionary<int, long> troopsCount)
		{
			if (TroopsList == null || troopsCount == null)
				return;

			// Items are matched by scene object type id; ids with no item are ignored, and
			// placeholder items without a type are skipped.
			foreach (var troopItem in TroopsList)
			{
				if (troopItem.SceneObjType != null && troopsCount.ContainsKey(troopItem.SceneObjType.Id))
				{
					troopItem.SelectableTroop.SetSelectorValueManualy((int)troopsCount[troopItem.SceneObjType.Id]);
				}
			}
		}

		public void RefreshSupportGroups(UserReadGuard user, Dictionary<int, Dictionary<int, long>> strategySupportGroups)
		{
			if (TroopsList == null)
				return;

			foreach (var troopItem in TroopsList)
			{
				if (troopItem.SceneObjType == null)
					continue;
				
				Dictionary<int,long> strategyTroopsSupport;
				// If a type has no support group entry, the lookup leaves null and Refresh
				// receives null.
				strategySupportGroups.TryGetValue(troopItem.SceneObjType.Id, out strategyTroopsSupport);
				
				troopItem.StrategyTroop.Refresh(user, strategyTroopsSupport);
			}
		}

		#region Helpers

		protected List<TroopItemContext.Params> GetTroopsParametersList()
		{
			if (TroopsGroupsList == null)
				return null;
			
			var troopsList = new List<TroopItemContext.Params>();

			// The flattened order follows the group order, and inside each kind strategy troops
			// come before regular troops.
			foreach (var troopsGroup in TroopsGroupsList)
			{
				if (troopsGroup.TroopsKindsList == null)
					continue;

				foreach (var troopsKind in troopsGroup.TroopsKindsList)
				{
					if (troopsKind.StrategyTroopsParametersList != null)
						troopsList.AddRange(troopsKind.StrategyTroopsParametersList);
					
					if (troopsKind.RegularTroopsParametersList != null)
						troopsList.AddRange(troopsKind.RegularTroopsParametersList);
				}
			}
			
			return troopsList;
		}

		protected IEnumerable<TroopsGroupIdContext.Params> GetTroopsGroupParamsList(UserReadGuard user, Dictionary<SceneObjectType, TroopsCount> troops, Params data)
		{
			foreach (var groupType in TroopsHelper.TroopGroupsPowerDescendingOrder)
			{
				// The robots group is left out whenever an emitter is given.
				if (groupType == TroopsGroupTypes.Robots && !data.EmitterRef.IsNull)
					continue;
				var groupId = (TroopsGroupId)groupType;
				var emitter = !data.EmitterRef.IsNull ? data.EmitterRef.Get(user) : null;

				// Each group gets its troops and its header, mutation type and the shared
				// parameters through the virtual hooks.
				yield return new TroopsGroupIdContext.Params
				{
					Troops = TroopsSortingHelper.GetTroopsByGroup(troops, groupType),
					GroupId = groupId,
					TroopMutationType = GetTroopMutationType(user, emitter, groupId),
					HeaderText = GetHeaderText(user, data.TroopsLocationType, emitter, groupId),
					GeneralParams = data
				};
			}
		}

		protected static void SetTroopsCallbacks(IEnumerable<TroopItemContext> troops,
			Action<UserReadGuard, int, long, bool> onChangeCount,
			Action<UserReadGuard, int> onChangeSelection)
		{
			foreach (var troopItem in troops)
			{
				// Handlers are added with +=, so null actions are skipped and nothing is removed
				// here.
				if (onChangeCount != null) {troopItem.SelectableTroop.OnSelectedCountChange += onChangeCount;}
				if (onChangeSelection != null) {troopItem.SelectableTroop.OnSelectionChanged += onChangeSelection;}
			}
		}

		protected IEnumerable<TroopItemContext.Params> GetTroopsParamsWithUiSettings(UserReadGuard user, List<TroopItemContext.Params> troops, Params data, bool isAddEmptyItem = true)
		{
			if (troops == null)
				return null;
			
			// An empty list gets one placeholder item carrying the header and empty text, unless
			// isAddEmptyItem is false.
			if (troops.Count == 0 && isAddEmptyItem)
				troops.Add(new TroopItemContext.Params
				{
					TroopsParams = new TroopsGroupIdContext.Params
					{
						HeaderText =
							GetHeaderText(user, data.TroopsLocationType),
						GeneralParams = new Params { EmitterRef = data.EmitterRef }
					},
					EmptyText = GetEmptyText(data),
					TroopType = TroopType.Empty
				});

			for (int i = 0; i < troops.Count; i++)
			{
				var troop = troops[i];

				if (i == 0)
				{
					// Only the first item can show the header, and only for bunker locations or
					// when the helper asks for bunker troops.
					if (TroopsSendingHelper.AreBunkerTroopsNecessaryToShow(data.FilterCategory, data.OrderId) || data.TroopsLocationType == TroopsLocationType.Bunker)
					{
						troop.HeaderVisibility = true;
					}
				}

				if (troop.TroopType != TroopType.Empty)
				{
					// GroupId
					int prev = i - 1;
					// The group label shows on the first item of each run of equal group ids. A
					// strike shows on the last item of a run, except the final item. For groups A,
					// A, B, this gives label on 0, strike on 1, label on 2.
					if (i == 0 || troops[prev].TroopsParams.GroupId != troop.TroopsParams.GroupId)
						troop.GroupIdTextVisibility = true;

					// Strike
					int next = i + 1;
					if (i < troops.Count - 1 && troop.TroopsParams.GroupId != troops[next].TroopsParams.GroupId)
						troop.StrikeVisibility = true;
				}

				// Writes the adjusted item back into the list at its index.
				troops[i] = troop;
			}

			return troops;
		}
		
		public Dictionary<int, long> GetAllSelectedTroops()
		{
			if (TroopsGroupsList == null)
				return null;
			
			var troops = new Dictionary<int, long>();
			
			foreach (var item in TroopsList)
			{
				// Only types with a positive selected quantity are included. A type id appearing
				// twice would make Dictionary.Add throw.
				if(item.SceneObjType != null)
					if(item.SelectableTroop.SelectedQuantity > 0)
					troops.Add(item.SceneObjType.Id,item.SelectableTroop.SelectedQuantity);
			}
			
			return troops;
		}

		#endregion
	}
}
