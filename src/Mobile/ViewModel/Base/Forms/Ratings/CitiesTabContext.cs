/*
 * A city list tab, loaded from the server 50 entries at a time, with a sorting drop-down and a
 * city-level filter drop-down. Each scroll-position change calls LoadCitiesImpl, which asks for
 * the next page starting at CityList.Count. AddCities appends the results and records the server's
 * last index. Changing either drop-down clears the list and scroll state through Reset, then loads
 * the first page again. The handlers are attached only while the context is enabled.
 */
using System.Collections.Generic;
using System.Globalization;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
	public class CitiesTabContext : RefreshableContext
	{
		/// <summary>
		/// Page size for each search request and the minimum number of loaded items before further
		/// pages are requested.
		/// </summary>
		private const int ItemsCount = 50;
		public readonly ContextList<AllianceCityItemContext> CityList = new ContextList<AllianceCityItemContext>();
		public readonly DropDownContext Sorting = new DropDownContext ();
		public readonly DropDownContext Filtering = new DropDownContext ("forms-EmbassyForm-AlliancesList-tabCities-dropDownFiltering-CityLevel", true);
		public readonly BoolProperty ShowOverlay = new BoolProperty();
		public readonly BoolProperty ResetVloc = new BoolProperty();
		public readonly IntProperty LastScrollPosition = new IntProperty();
		private int _myCityLevel = 1;
		private OrderTypeId _sortingType = OrderTypeId.Distance;
		/// <summary>
		/// Filter drop-down index, which is also the city level sent to the search.
		/// </summary>
		private int _indexCityLevel;
		/// <summary>
		/// Offset of the next page, equal to the number of cities already loaded, or 0 before the
		/// first page.
		/// </summary>
		private int _startListFromIndex;
		/// <summary>
		/// Last index reported by the server, used to stop requesting pages past the end.
		/// </summary>
		private int _lastIndex;

		private readonly string[] _dropDownListSorting = new[]
		{
			"forms-EmbassyForm-AlliancesList-tabCities-dropDownSorting-Distance",
			"forms-EmbassyForm-AlliancesList-tabCities-dropDownSorting-Realm"
		};

		public CitiesTabContext ()
		{
		}
		
		protected override void OnEnabled ()
		{
			Sorting.OnItemSelected += OnSortingItemSelected;
			Filtering.OnItemSelected += OnFilteringItemSelected;
			LastScrollPosition.OnChange += LoadCitiesImpl;
		}
		
		protected override void OnDisabled ()
		{
			Sorting.OnItemSelected -= OnSortingItemSelected;
			Filtering.OnItemSelected -= OnFilteringItemSelected;
			LastScrollPosition.OnChange -= LoadCitiesImpl;
			// Resetting the scroll position means the next enable starts from the top.
			LastScrollPosition.Set(0);
		}
		
		protected override void Initialize (UserReadGuard user)
		{
			_myCityLevel = user.Alliance.City.Level;

			Sorting.Set (_dropDownListSorting, 0, true, false);

			var filter = new List<string>();
			// The loop is inclusive, so there are Count + 1 entries from "0" up to Count, and a
			// drop-down index equals the level it shows. For example, 5 level infos give "0".."5".
			for (int i = 0; i <= StaticData.Current.AllianceCityData.CityLevelInfos.Count; i++) 
			{
				filter.Add(i.ToString(CultureInfo.InvariantCulture));
			}
			
			// A level of 0 falls back to the default level so the filter never preselects level 0.
			var index = _myCityLevel == 0 ? StaticData.Current.AllianceCityData.DefaultCityLevel : _myCityLevel;
			Filtering.Set(filter, index, false, false);
		}
		
		protected override void Subscribe (UserReadGuard user)
		{
			Subscriber.Enable(user.Alliance.City.OnChanged);
			Subscriber.Enable(user.Alliance.OnChanged);
		}
		
		protected override void Refresh (UserReadGuard user)
		{
			_myCityLevel = user.Alliance.City.Level;
			foreach (var city in CityList) {
				// Row buttons are disabled while the alliance deletion is in progress.
				city.SetButtonsActivity(!user.Alliance.DeletionInProgress);
			}
		}
		
		public void LoadCities(bool defaultValues = false)
		{
			// With defaultValues, sorting returns to Distance and the filter returns to the user's
			// own city level, or to the default level when there is no alliance or alliance city.
			// This happens before the load.
			if (defaultValues) 
			{
				int cityLevel;
				using(var user = AppModel.EditUserOrUseCurrent())
				{
					if (!user.Alliance.HasAlliance || !user.Alliance.City.HasAllianceCity)
					{
						cityLevel = StaticData.Current.AllianceCityData.DefaultCityLevel;
					}
					else
					{
						_myCityLevel = cityLevel = user.Alliance.City.Level;
					}
				}

				_sortingType = OrderTypeId.Distance;
				// The sorting enum value is used directly as the drop-down index, matching the
				// reverse cast in OnSortingItemSelected.
				Sorting.SetIndex((int)_sortingType);

				_indexCityLevel = cityLevel;
				Filtering.SetIndex(_indexCityLevel);
			}

			LoadCitiesImpl();
		}

		private void LoadCitiesImpl()
		{
			// After the first page, loading stops if the loaded count is below one page or beyond
			// the server's last index. For example, 50 loaded with last index 120 loads more. 30
			// loaded stops, because the first page came back short.
			if (_startListFromIndex > 0 && (_startListFromIndex < ItemsCount || _startListFromIndex > _lastIndex))
			{
				return;
			}

			var searchCitiesCmd = new AllianceCitySearchCmd(_indexCityLevel, _sortingType,
					_sortingType == OrderTypeId.Influence, _startListFromIndex, ItemsCount);
			searchCitiesCmd
				.IfOk(AddCities)
				.IfStarting(cmd => ShowOverlay.Set(true))
				.IfFinished(cmd => ShowOverlay.Set(false))
				.IfError(cmd => ShowOverlay.Set(false))
			.Execute();
		}

		private void AddCities(IGameCmd cmd)
		{
			var searchAllianceCitiesCmd = (AllianceCitySearchCmd)cmd;
			var response = searchAllianceCitiesCmd.Response.Dto;
			// An empty response leaves the list and paging offsets unchanged.
			if (response == null) { return; }

			var items = response.CitySearchItems;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				CityList.Add(user, items);
			}

			_lastIndex = response.LastIndex;
			// The next request starts after everything loaded so far. For example, 100 items means
			// offset 100.
			_startListFromIndex = CityList.Count;
		}
		
		public void Reset()
		{
			_startListFromIndex = 0;
			// Flipping the flag signals the view to reset, whatever the current value is.
			ResetVloc.Set(!ResetVloc);
			CityList.Clear();
			LastScrollPosition.Set(0);
		}

		private void OnFilteringItemSelected()
		{
			if (_indexCityLevel == Filtering.Index)
			{
				return;
			}

			_indexCityLevel = Filtering.Index;
			// The scroll handler is detached while Reset sets the scroll position to 0, so that
			// change cannot start its own load. LoadCities below then requests the first page
			// once.
			LastScrollPosition.OnChange -= LoadCitiesImpl;
			Reset();
			LastScrollPosition.OnChange += LoadCitiesImpl;
			LoadCities();
		}

		private void OnSortingItemSelected()
		{
			// Reselecting the current sorting does nothing, which keeps the loaded list.
			if ((int)_sortingType == Sorting.Index)
			{
				return;
			}

			_sortingType = (OrderTypeId)Sorting.Index;
			LastScrollPosition.OnChange -= LoadCitiesImpl;
			Reset();
			LastScrollPosition.OnChange += LoadCitiesImpl;
			LoadCities();
		}
	}
}
