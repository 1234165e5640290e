/*
 * Drives the form for one external building by choosing which of three tabs to show and passing
 * the building to the tab that is selected. On each refresh, TrySetBuilding resolves the building,
 * either from the user's current data by slot id or from the state. Refresh then updates the
 * visibility flags, picks the tab and calls OnTabIndexChanged. That method gives the selected tab
 * its data and writes the index back into CurrentState.TabToOpen, so a later refresh reopens the
 * same tab.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings
{
	public class MilitaryExternalBuildingFormContext : FormContext<MilitaryExternalBuildingFormContext.State>
	{
		public TabsContext Tabs;

		private ExternalBuildingType _buildingType;
		private ExternalBuilding _building;

		public readonly BoolProperty ShowTabs = new BoolProperty();
		public readonly BoolProperty IsBuildingProducible = new BoolProperty();
		public readonly BoolProperty HasBuildingGarrisons = new BoolProperty();

		public MilitaryExternalBuildingFormContext()
		{
			// The order here must match the Tab enum values (Info 0, Garrison 1, Production 2),
			// because tabs are looked up by casting Tab to an index.
			Tabs = new TabsContext(
				new MilitaryExternalBuildingInfoTabContext(),
				new MilitaryExternalBuildingGarrisonsTabContext(),
				new MilitaryExternalBuildingProductionTabContext()
			);
		}

		protected override void OnEnabled()
		{
			// The handler is attached only while the form is enabled and removed in OnDisabled, so
			// a disabled form does not push data into its tabs.
			Tabs.OnTabIndexChange += OnTabIndexChanged;
		}

		protected override void OnDisabled()
		{
			Tabs.OnTabIndexChange -= OnTabIndexChanged;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.ExternalBuildings.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			TrySetBuilding(user);

			// Tabs are shown only for a building that is built (level above zero), is neither
			// broken nor deploying, and has a slot.
			ShowTabs.Set(_building != null && _building.ConstructionInfo.Level > 0 && !_building.IsBroken && !_building.IsDeploying && _building.SlotId != null);
			IsBuildingProducible.Set(_building != null && (_building.IsScrewsFactory || _building.IsUserPrizeFactory));
			HasBuildingGarrisons.Set(_building != null);

			// When the tabs are hidden, the form falls back to the Info tab, which stays reachable
			// without the tab bar.
			if (!ShowTabs)
			{
				CurrentState.TabToOpen = Tab.Info;
			}

			Tabs.Index = (int) CurrentState.TabToOpen;
			// This is called directly so the selected tab receives the building resolved in this
			// refresh.
			OnTabIndexChanged();
		}

		public enum Tab
		{
			Info,
			Garrison,
			Production
		}

		public class State
		{
			public int? SlotId;
			public Tab TabToOpen;
			public ExternalBuilding Building;
			public ExternalBuildingType BuildingType;
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public struct Data
		{
			public ExternalBuilding Building;
			public ExternalBuildingType BuildingType;
		}

		private void TrySetBuilding(UserReadGuard user)
		{
			// A slot id takes precedence and is looked up in live data. For example, with SlotId 5
			// and no building in that slot, the building is null and the type comes from the
			// state.
			var building = CurrentState.SlotId != null ? user.ExternalBuildings.GetBuildingBySlotId(CurrentState.SlotId.Value) : CurrentState.Building;
			var buildingType = building == null ? CurrentState.BuildingType : building.Type;

			_building = building;
			_buildingType = buildingType;
		}

		private void OnTabIndexChanged()
		{
			// Any index outside 0 to 2 reaches the default branch and is logged.
			switch ((Tab)Tabs.Index)
			{
				case Tab.Info:
					var infoContext = Tabs[(int)Tab.Info] as ISettableContext<Data>;
					if (infoContext != null)
					{
						// Only the Info tab receives the building type, so it can describe a type
						// even when no building exists.
						infoContext.Set(new Data { Building = _building, BuildingType = _buildingType });
					}
					break;

				case Tab.Garrison:
					var garrisonsContext = Tabs[(int)Tab.Garrison] as ISettableContext<Data>;
					if (garrisonsContext != null)
					{
						garrisonsContext.Set(new Data { Building = _building });
					}
					break;

				case Tab.Production:
					if (Tabs.Index == (int)Tab.Production && IsBuildingProducible)
					{
						var settableContext = Tabs[(int)Tab.Production] as ISettableContext<Data>;
						if (settableContext != null)
						{
							settableContext.Set(new Data { Building = _building });
						}
					}
					break;

				default:
					Log.Error("Wrong tab index!");
					break;
			}

			CurrentState.TabToOpen = (Tab)Tabs.Index;
		}
	}
}
