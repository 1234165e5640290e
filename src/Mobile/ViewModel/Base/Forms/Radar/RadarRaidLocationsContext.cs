/*
 * Lists the raid locations available to the user, filtered by kind and ordered by story status and
 * level, and shows whether more locations can be bought. Initialize finds the radar station and
 * fills both drop-downs from fixed key arrays. The drop-down handler stores their indices and
 * marks the context dirty, so Refresh rebuilds the collection and counters. When no raid location
 * exists at subscribe time, normalized ticks update a countdown to the next day; once locations
 * appear, they stop and force a refresh. ClickAddMoreLocations opens a popup for buying and using
 * extra raid location items.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup;
using Assets.Core.Dependencies.Utility;

namespace Assets.Mobile.ViewModel.Base.Forms.Radar
{
	public class RadarRaidLocationsContext : RefreshableContext
	{
		/// <summary>
		/// Values must follow the order of _types, since GetLocations casts the drop-down index to
		/// this enum.
		/// </summary>
		private enum Types
		{
			All,
			Attack,
			Deffence
		}

		/// <summary>
		/// Positions match _states; SortByLevel treats only index 1 as ascending.
		/// </summary>
		private enum States
		{
			Decrease,
			Increase
		}

		private readonly string[] _states = new[] { "forms-radarForm-raidLocations-filters-decrease", "forms-radarForm-raidLocations-filters-increase" };
		private readonly string[] _types  = new[] { "forms-radarForm-raidLocations-filters-all", "forms-radarForm-raidLocations-filters-attack", "forms-radarForm-raidLocations-filters-deffence" };

		public readonly ContextList<RaidLocationContext> Collection = new ContextList<RaidLocationContext>();
		public readonly StringProperty SearchRadius = new StringProperty();
		public readonly IntProperty FoundCount = new IntProperty();
		public readonly IntProperty FilteredCount = new IntProperty();
		public readonly BoolProperty UpdateLocationsTimeVisibility = new BoolProperty();
	    public readonly BoolProperty AdditionalRaidLocationsEnabled = new BoolProperty();
		public readonly BoolProperty ResetVloc = new BoolProperty();
		public readonly BoolProperty HasAnyLocations = new BoolProperty();
		public readonly BoolProperty HasAdditionalRaidLocationItems = new BoolProperty();

		public readonly DropDownContext DropDownMenuState = new DropDownContext();
		public readonly DropDownContext DropDownMenuTypes = new DropDownContext();

		public readonly StringProperty Time = new StringProperty();

        private UserRef<SceneObject> _sceneObjectRef;

		/// <summary>
		/// Instance fields starting at zero, so a new context opens on All and Decrease.
		/// </summary>
		private int _menuTypesIndex;
		private int _menuStatesIndex;

		public void ResetCamera()
		{
			ResetVloc.Set(!ResetVloc.Value);
		}

		protected override void Initialize(UserReadGuard user)
		{
			var radarBuilding = user.Sector.GetBuildingByType(SceneObjectTypeId.RadarStation);
			if (radarBuilding == null)
				throw new System.NullReferenceException("Radar building os not present on the sector. Cannot open radar form.");

			_sceneObjectRef = new UserRef<SceneObject>(user, radarBuilding);

			DropDownMenuTypes.Set(_types, _menuTypesIndex);
			DropDownMenuState.Set(_states, _menuStatesIndex);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Raids.LocationsChanged);
			Subscriber.Enable(user.Raids.LocationChanged);
		    if (AppModel.Settings.Features.AdditionalRaidLocationsEnabled)
		        Subscriber.Enable(user.BlackMarket.ItemsChanged);
            // Ticks are enabled only when no raid location existed when subscribing.
            if (!LocationsHelper.CheckRaidLocationExistance(user))
				Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			// The countdown text is updated on each tick, before the existence check.
			Time.Set(FormatHelper.GetDateTimeString(LocationsHelper.GetTimeLeftToNextday(user), DateFormatModes.Full));

			if (!LocationsHelper.CheckRaidLocationExistance(user)) return;

			// Once a location exists the ticks stop, and marking dirty lets Refresh show the new
			// list.
			Subscriber.DisableOnNormalized();
			MarkAsDirty();
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (_sceneObjectRef.IsNull)
                return;

			// If the drop-downs' indices differ from the stored ones, the camera flag is flipped
			// before SetIndex below restores the stored indices.
			if (_menuTypesIndex != DropDownMenuTypes.Index || _menuStatesIndex != DropDownMenuState.Index)
				ResetVloc.Set(!ResetVloc.Value);

			var radarBuilding = _sceneObjectRef.Get(user);
			var levelInfo = radarBuilding.GetBuildingLevelInfo();
			if (levelInfo == null)
				return;

			// Shows zero when this level has no radius.
			SearchRadius.SetLocalizedValue("forms-radar-rangeValue", levelInfo.MineRadarRadius ?? 0);
			DropDownMenuTypes.SetIndex(_menuTypesIndex);
			DropDownMenuState.SetIndex(_menuStatesIndex);

			// foundCount covers all available locations before the kind filter, while
			// FilteredCount is taken after it. For example, with 5 available, 2 of them attacking,
			// and Attack selected, the counts are 5 and 2.
			var locations = GetLocations(user, out int foundCount);

			SetLocations(user, locations);

			FoundCount.Set(foundCount);
			FilteredCount.Set(Collection.Count);
			HasAnyLocations.Set(user.Raids.Locations != null && user.Raids.Locations.Any(l => LocationsHelper.IsAvailable(l)));
			// The next-update time is shown only when no location is available and the user has a
			// map position.
			UpdateLocationsTimeVisibility.Set(!HasAnyLocations && user.MapPos != null);
		    AdditionalRaidLocationsEnabled.Set(AppModel.Settings.Features.AdditionalRaidLocationsEnabled && BlackMarketItemHelper.ValidateAditionalLocationsItemDisplay(user));
		    // Owned items are looked up only when the feature is on and the display check passes;
		    // otherwise the flag stays false.
		    var hasItems = false;
		    if (AdditionalRaidLocationsEnabled)
		    {
		        var items = BlackMarketItemsProvider.GetAdditionalRaidLocationsItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
		        hasItems = items != null && items.Any();
		    }
		    HasAdditionalRaidLocationItems.Set(hasItems);
        }

		private IEnumerable<RaidLocation> GetLocations(UserReadGuard user, out int foundCount)
		{
			foundCount = 0;
			
			if(user.Raids.Locations == null)
				return Enumerable.Empty<RaidLocation>();

			// Lazy sequence: Count enumerates it once and the sorted query enumerates it again.
			var availebale = user.Raids.Locations.Where(LocationsHelper.IsAvailable);
			var type = (Types)DropDownMenuTypes.Index;

			foundCount = availebale.Count();

			return GetSortedLocations(availebale).Where(l => IsAvailableByType(l, type));
		}

		private void OnIndexChanged()
		{
			_menuTypesIndex = DropDownMenuTypes.Index;
			_menuStatesIndex = DropDownMenuState.Index;

			ResetCamera();
			MarkAsDirty();
		}

		protected override void OnEnabled()
		{
		    DropDownMenuTypes.OnItemSelected += OnIndexChanged;
			DropDownMenuState.OnItemSelected += OnIndexChanged;
		}

		protected override void OnDisabled()
		{
		    DropDownMenuTypes.OnItemSelected -= OnIndexChanged;
			DropDownMenuState.OnItemSelected -= OnIndexChanged;
		}

		private static int SortByStoryInfo(RaidLocation location)
		{
			// Story locations get key 0, so they sort before the rest.
			if (location != null && location.StoryInfo != null)
				return 0;

			return 1;
		}

		private int SortByLevel(RaidLocation location)
		{
			// With levels 3 and 7, Decrease (index 0) gives keys -3 and -7, so 7 comes first;
			// Increase gives 3 then 7. Any index other than 1 sorts descending.
			return location.Level * (DropDownMenuState.Index != 1 ? (-1) : 1);
		}

		protected virtual void SetLocations(UserReadGuard user, IEnumerable<RaidLocation> locations)
		{
			Collection.Set(user, locations);
		}

		private IEnumerable<RaidLocation> GetSortedLocations(IEnumerable<RaidLocation> locations)
		{
			if (locations == null)
				return Enumerable.Empty<RaidLocation>();

			return locations.OrderBy(l => SortByStoryInfo(l)).ThenBy(l => SortByLevel(l));
		}

		private static bool IsAvailableByType(RaidLocation location, Types raidLocationaType)
		{
			// Null locations are dropped; All, or any unmatched enum value, passes everything
			// else.
			if (location == null)
				return false;

			switch (raidLocationaType)
			{
				case Types.Attack:
					return location.KindId == RaidLocationKindId.Attacking;

				case Types.Deffence:
					return location.KindId == RaidLocationKindId.Defensive;
			}

			return true;
		}

	    public void ClickAddMoreLocations()
	    {
	        IEnumerable< BlackMarketItemBaseContext.Parameters> items;
            // Items are read while the user guard is held and the guard is released before the
            // popup opens. This list uses AllItems, whereas Refresh checks OwnItemsOnly. If usage
            // validation fails, no popup opens.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!BlackMarketItemHelper.ValidateAdditionalRobberyItemUsage(user))
                    return;
                items = BlackMarketItemsProvider.GetAdditionalRaidLocationsItems(user, BlackMarketItemsProvider.State.AllItems);
            }
            AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, new BuyAndUseItemContext.BlackMarketItemState<BlackMarketAdditionalRobberyItemContext>
            {
                Items = items,
                Header = Localizer.Instance.Localize("popups-useItemConfirmationPopup-additionalRobberyItem-title"),
                Description = Localizer.Instance.Localize("popups-useItemConfirmationPopup-additionalRobberyItem-description"),
            });
        }
	}
}
