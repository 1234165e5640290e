/*
 * Backs the emitter history tab, which switches between resource transfers, antigen transfers and
 * antigen usage. Set stores the location and starting tab, and OnEnabled pushes that tab into
 * TabIndex. From then on TabIndex is the source of truth: Initialize makes every TabIndex change
 * mark the context dirty, and Refresh reads the tab back from it. Refresh then rebuilds Collection
 * from the tower's history for that tab and raises the matching empty-history flag.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Emitters
{
	public class EmitterHistoryTabContext : RefreshableContext
	{
		public enum Tab
		{
			ResourcesTransfering,

			AntigenTransferinng,

			AntigenUsage
		};

		/// <summary>
		/// Only a cache of TabIndex after enabling; Refresh overwrites it from TabIndex before use.
		/// </summary>
		private Tab _currentTab;
		private Core.Model.Gameplay.UserRef<Core.Model.Gameplay.Locations.Location> _locRef;

		public readonly ContextList<EmitterHistoryItemContext> Collection = new ContextList<EmitterHistoryItemContext>();
		public readonly IntProperty TabIndex = new IntProperty();
		public readonly StringProperty Message = new StringProperty();
		public readonly BoolProperty ResourceTransferHistoryIsEmpty = new BoolProperty();
		public readonly BoolProperty AntigenTransferHistoryIsEmpty = new BoolProperty();
		public readonly BoolProperty AntigenUsageHistoryIsEmpty = new BoolProperty();

		public EmitterHistoryTabContext()
		{
		}

		protected override void Initialize(UserReadGuard user)
		{
			// Switching tabs in the view marks the context dirty, so the list is rebuilt for the
			// new tab.
			TabIndex.OnChange += MarkAsDirty;
		}

		protected override void OnEnabled()
		{
			TabIndex.Set((int)_currentTab);
		}

		public EmitterHistoryTabContext Set(Core.Model.Gameplay.UserRef<Core.Model.Gameplay.Locations.Location> locRef, Tab tab = Tab.ResourcesTransfering)
		{
			_currentTab = tab;
			_locRef = locRef;
			return this;
		}
		protected override void Refresh(UserReadGuard user)
		{
			// Indices 0 to 2 map to the three tabs; any other value reaches the default branch and
			// throws.
			_currentTab = (Tab)TabIndex.Value;
			var loc = _locRef.Get(user);
			// Missing location or tower data returns before Clear, so the previous list and empty
			// flags stay as they were.
			if (loc == null || loc.GameData == null || loc.GameData.TowerData == null)
			{
				return;
			}
			LocationTowerData towerData = loc.GameData.TowerData;
			Collection.Clear();
			switch (_currentTab)
			{
				case Tab.ResourcesTransfering:
					Collection.Set(GetResourceTransfer(towerData));
					break;
				case Tab.AntigenTransferinng:
					Collection.Set(GetAntigenItems(towerData.AntigenTransferHistory, loc.Id));
					break;
				case Tab.AntigenUsage:
					// Mutation records are handed over directly and reach the AntigenMutation
					// overload of the item context.
					Collection.Set(towerData.AntigenMutationHistory);
					break;
				default:
					throw new InvalidOperationException("Tab doesn't exists");
			}
			// At most one empty flag can be true, the one for the current tab, so each tab's empty
			// message shows only on its own tab.
			bool isEmpty = Collection.Count == 0;
			ResourceTransferHistoryIsEmpty.Set(_currentTab == Tab.ResourcesTransfering && isEmpty);
			AntigenTransferHistoryIsEmpty.Set(_currentTab == Tab.AntigenTransferinng && isEmpty);
			AntigenUsageHistoryIsEmpty.Set(_currentTab == Tab.AntigenUsage && isEmpty);
		}

		/// <summary>
		/// Merges the tower's own transfers (tagged -1) with each fortification's transfers (tagged
		/// with its type id).
		/// </summary>
		private static IEnumerable<EmitterHistoryItemContext.StateResources> GetResourceTransfer(LocationTowerData towerData)
		{
			List<EmitterHistoryItemContext.StateResources> historyItems = new List<EmitterHistoryItemContext.StateResources>();
			historyItems.AddRange(GetResourcesItems(towerData.ResourceTransferHistory, -1));
			// Without fortification data the tower's own transfers return in their stored order,
			// since the sort below is skipped.
			if (towerData.FortificationData == null || towerData.FortificationData.Fortifications == null)
			{
				return historyItems;
			}
			foreach (TowerFortification item in towerData.FortificationData.Fortifications)
			{
				int typeId = (int)item.TypeId;
				historyItems.AddRange(GetResourcesItems(item.ResourceTransferHistory, typeId));
			}
			// Comparing right to left sorts by date descending, so the newest transfer comes
			// first.
			historyItems.Sort(
				(EmitterHistoryItemContext.StateResources left, EmitterHistoryItemContext.StateResources right) =>
					right.ResourcesTransfer.Date.CompareTo(left.ResourcesTransfer.Date));
			return historyItems;
		}

		private static IEnumerable<EmitterHistoryItemContext.State> GetAntigenItems(IEnumerable<AntigenTransfer> list,
			long id)
		{
			// A null history yields no items rather than failing.
			if (list == null)
			{
				yield break;
			}
			foreach (AntigenTransfer antigenTransfer in list)
			{
				EmitterHistoryItemContext.State state = new EmitterHistoryItemContext.State();
				state.AntigenTransfer = antigenTransfer;
				state.TowerId = id;
				yield return state;
			}
		}

		private static IEnumerable<EmitterHistoryItemContext.StateResources> GetResourcesItems(
			IEnumerable<ResourceTransfer> list, int typeId)
		{
			if (list == null)
			{
				yield break;
			}
			foreach (ResourceTransfer resourcesTransfer in list)
			{
				EmitterHistoryItemContext.StateResources state = new EmitterHistoryItemContext.StateResources();
				state.ResourcesTransfer = resourcesTransfer;
				state.FortificationTypeId = typeId;
				yield return state;
			}
		}
	}
}
