/*
 * Drives a three-tab alliances screen: alliance list, join immediately, and a city list. The
 * constructor builds one tab item per Tab value in enum order, so tab positions line up with the
 * index constants. Refresh records whether the user has an alliance, then applies a pending
 * TabToOpen or restores the last open tab. While enabled, tab changes are tracked so a later
 * Refresh returns to the same tab. JoinAllianceInProgress is static and shared by every instance:
 * a join event from either list tab sets it, and UpdateCommandStatus clears it once the alliance
 * model is no longer loading.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
	public class AlliancesTabContext : Core.ViewModel.Common.Contextes.RefreshableContext
	{
		private const int ALLIANCE_LISTS_TAB_INDEX = 0;
		private const int ENTER_TO_ALLIANCE_TAB_INDEX = 1;
		private const int CITIES_TAB_INDEX = 2;
		private const int NOTHING_TO_OPEN = -1;

		public readonly TabsContext Tabs;
		public readonly BoolProperty HasUserAlliance = new BoolProperty();
		public readonly BoolProperty CitiesListEnabled = new BoolProperty();

		private AlliancesDataContext _alliancesDataContext;
		private CitiesTabContext _citiesTabContext;
		private int _lastOpenTab;

		public enum Tab
		{
			AlliancesList,
			EnterToAlliance,
			CitiesList
		}

		public AlliancesTabContext()
		{
			// Enum.GetValues returns the values ordered by their underlying number, so tab i is
			// Tab value i: AlliancesList 0, EnterToAlliance 1, CitiesList 2. This matches the
			// *_TAB_INDEX constants used in Refresh, TryToResetAlliances and OnTabIndexChange.
			var tabs = (Tab[])System.Enum.GetValues(typeof(Tab));

			var tabItems = new TabItem[tabs.Length];

			for (var i = 0; i < tabs.Length; i++)
			{
				tabItems[i] = CreateTabItem(tabs[i]);
			}

			Tabs = new TabsContext(tabItems);
		}

		public static bool JoinAllianceInProgress { get; private set; }
		/// <summary>
		/// Defaults to 0, so the first Refresh of a new instance opens the alliance list tab.
		/// </summary>
		public int TabToOpen { private get; set; }

		private TabItem CreateTabItem(Tab tab)
		{
			switch (tab)
			{
				case Tab.AlliancesList:
					return GetAllianceListTab();
				case Tab.EnterToAlliance:
					return GetEnterToAllianceTab();
				case Tab.CitiesList:
					return GetCitiesListTab();
				default:
					throw new System.InvalidOperationException("Tab doesn't exists");
			}
		}

		protected override void OnEnabled()
		{
			Tabs.OnTabIndexChange += OnTabIndexChange;
		}

		protected override void OnDisabled()
		{
			Tabs.OnTabIndexChange -= OnTabIndexChange;
		}

		protected override void Initialize(UserReadGuard user)
		{
			CitiesListEnabled.Set(AppModel.Settings.Features.CitySearchEnabled);
		}

		protected override void Refresh(UserReadGuard user)
		{
			var hasAlliance = user.Alliance.HasAlliance;
			HasUserAlliance.Set(hasAlliance);

			// Only tabs 0 and 1 are honoured as requests; the request is then consumed by setting
			// it to NOTHING_TO_OPEN. If TabToOpen is 2, neither branch runs, the current index is
			// kept, and the value stays at 2 for later refreshes.
			if (TabToOpen == ALLIANCE_LISTS_TAB_INDEX || TabToOpen == ENTER_TO_ALLIANCE_TAB_INDEX)
			{
				Tabs.Index = TabToOpen;
				_lastOpenTab = TabToOpen;
				TabToOpen = NOTHING_TO_OPEN;
			}

			if (TabToOpen == NOTHING_TO_OPEN)
			{
				Tabs.Index = _lastOpenTab;
			}
		}

		protected virtual TabItem GetAllianceListTab()
		{
			_alliancesDataContext = new AlliancesDataContext();
			_alliancesDataContext.OnJoinInited += OnJoinInited;

			return new TabItem(_alliancesDataContext, () =>
			{
				_alliancesDataContext.LoadRatings(HasUserAlliance, HasUserAlliance, true);
			});
		}

		protected virtual TabItem GetEnterToAllianceTab()
		{
			var enterLobbyContext = new EnterImmediatelyTabContext();
			enterLobbyContext.OnJoinInited += OnJoinInited;

			return new TabItem(enterLobbyContext, enterLobbyContext.LoadAlliances);
		}

		protected virtual TabItem GetCitiesListTab()
		{
			_citiesTabContext = new CitiesTabContext();

			return new TabItem(_citiesTabContext, () =>
			{
				_citiesTabContext.LoadCities(true);
			});
		}

		public void UpdateCommandStatus(UserReadGuard user)
		{
			// While the alliance model is loading, the flag stays set so the join button remains
			// blocked.
			if (user.Alliance.IsLoading)
			{
				//button will be unblocked after reconnect on join cmd completed
				return;
			}

			JoinAllianceInProgress = false;
		}

		private static void OnJoinInited()
		{
			JoinAllianceInProgress = true;
		}

		/// <summary>
		/// Reloads data only for the tab currently shown; on the cities tab, or any other index,
		/// nothing happens.
		/// </summary>
		public void TryToResetAlliances()
		{
			switch (Tabs.Index)
			{
				case ENTER_TO_ALLIANCE_TAB_INDEX:
					var tab = (EnterImmediatelyTabContext)Tabs[Tabs.Index];
					if (tab == null)
					{
						return;
					}
					tab.LoadAlliances();
					break;
				case ALLIANCE_LISTS_TAB_INDEX:
					_alliancesDataContext.LoadRatings(HasUserAlliance, HasUserAlliance, true);
					break;
			}
		}

		private void OnTabIndexChange()
		{
			// Remembered so Refresh can restore this tab when no explicit request is pending;
			// switching to the cities tab also resets that tab's context.
			_lastOpenTab = Tabs.Index;
			if (Tabs.Index == CITIES_TAB_INDEX)
			{
				_citiesTabContext.Reset();
			}
		}
	}
}
