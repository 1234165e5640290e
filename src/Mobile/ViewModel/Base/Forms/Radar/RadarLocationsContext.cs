/*
 * Builds the radar form's list of mine locations for the sector's radar station, filtered by
 * resource type and occupancy and sorted with the user's own mines first. Initialize finds the
 * radar building and fills both drop-downs. Location and unit events mark the context dirty, and
 * Refresh then shows the search range and calls RefreshMines. When the set of occupied location
 * ids has changed since the last pass, RefreshMines first runs GetOwnLocationsCmd for the new ids
 * and leaves the list rebuild to the refresh that its callback triggers. The base properties keep
 * the selected indices in static fields, so all instances share them.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Dependencies.Utility;

namespace Assets.Mobile.ViewModel.Base.Forms.Radar
{
	public class RadarLocationsContext : RefreshableContext
	{
	    #region Fields
        private UserRef<SceneObject> _sceneObjectRef;
        private List<long> _prevOccupiedLocations;
        /// <summary>
        /// Static, so every instance that uses the base properties reads and writes the same
        /// selection; Initialize resets both to zero.
        /// </summary>
        private static int _currentMenuType;
        private static int _currentMenuState;

        public readonly ContextList<LocationItemContext> Collection = new ContextList<LocationItemContext>();
        public readonly StringProperty SearchRadius = new StringProperty();
        public readonly IntProperty FoundCount = new IntProperty();
        public readonly DropDownContext DropDownMenuState = new DropDownContext();
        public readonly DropDownContext DropDownMenuTypes = new DropDownContext();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly BoolProperty ResetVloc = new BoolProperty();
	    #endregion

	    #region Constants
        /// <summary>
        /// First entry of GetMenuTypes, so it sits at index 0, which CheckResourceType treats as no
        /// type filter.
        /// </summary>
        protected virtual string AllTypes => "forms-radar-resourceType-all";
	    #endregion

	    #region Properties
        protected virtual int CurrentMenuType
        {
            get { return _currentMenuType; }
            set { _currentMenuType = value; }
        }

        protected virtual int CurrentMenuState
        {
            get { return _currentMenuState; }
            set { _currentMenuState = value; }
        }
	    #endregion
        
	    #region Methods

        protected override void Initialize(UserReadGuard user)
        {
            // The form needs a radar station on the sector and refuses to open without one.
            var radarBuilding = user.Sector.GetBuildingByType(SceneObjectTypeId.RadarStation);
            if (radarBuilding == null)
                throw new System.NullReferenceException("Radar building os not present on the sector. Cannot open radar form.");

            _sceneObjectRef = new UserRef<SceneObject>(user, radarBuilding);

            // The chained assignment sets CurrentMenuState and CurrentMenuType to 0 before either
            // drop-down is filled, so both start on their first entry.
            DropDownMenuTypes.Set(GetMenuTypes(), CurrentMenuType = CurrentMenuState = 0);
            DropDownMenuState.Set(GetMenuStates(user), CurrentMenuState);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
			// IsLoading is read as a bool here; while it is set, or while the building reference
			// is empty, the list is left as it is.
			if (IsLoading || _sceneObjectRef.IsNull)
                return;

            // Pushes the stored indices back into the drop-downs so they match the filter used
            // below.
            DropDownMenuTypes.SetIndex(CurrentMenuType);
            DropDownMenuState.SetIndex(CurrentMenuState);
            
            var radarBuilding = _sceneObjectRef.Get(user);
            var levelInfo = radarBuilding.GetBuildingLevelInfo();
            if (levelInfo == null)
                return;

            // With no mine radius at this level, the range text keeps its previous value.
            if (levelInfo.MineRadarRadius.HasValue)
                SearchRadius.SetLocalizedValue("forms-radar-rangeValue", levelInfo.MineRadarRadius);
		            
            RefreshMines(user);
        }
        
        protected override void OnEnabled()
        {
            DropDownMenuState.OnItemSelected += OnIndexChanged;
            DropDownMenuTypes.OnItemSelected += OnIndexChanged;
        }
        
        protected override void OnDisabled()
        {
            DropDownMenuState.OnItemSelected  -= OnIndexChanged;
            DropDownMenuTypes.OnItemSelected -= OnIndexChanged;
        }

        /// <summary>
        /// One handler serves both drop-downs, so it stores both indices whichever one changed,
        /// then marks dirty so Refresh rebuilds the list.
        /// </summary>
        private void OnIndexChanged()
        {
            CurrentMenuType = DropDownMenuTypes.Index;
            CurrentMenuState = DropDownMenuState.Index;

            ResetCamera();
            MarkAsDirty();
        }
        
        /// <summary>
        /// Adds a fourth state only for users in an alliance; it becomes index 3, which CheckState
        /// handles.
        /// </summary>
        virtual protected IEnumerable<string> GetAdditionalStates(UserReadGuard user)
        {
            if (user.Alliance.UserAllianceId.HasValue)
                yield return "forms-radar-state-occupiedByAllience";
        }
        
        protected void RefreshMines(UserReadGuard user)
        {
            var occupiedLocationIds = user.Units.FindOccupatedLocationIds();
            // On the first pass _prevOccupiedLocations is null and the list is built at once.
            // Later, only ids absent from the previous set are requested. The callback stores the
            // new set and marks dirty, so the next Refresh finds equal sets and builds the list.
            if (_prevOccupiedLocations != null && !LocationsHelper.IsEqual(_prevOccupiedLocations, occupiedLocationIds))
            {
                var newLocations = occupiedLocationIds.Except(_prevOccupiedLocations).ToList();
                var cmd = new GetOwnLocationsCmd(newLocations);
                cmd.IfFinished(c =>
                               {
                    _prevOccupiedLocations = occupiedLocationIds;
                    MarkAsDirty();
                });
                cmd.Execute();
                return;
            }

            SetCollection(user);

            // Counts the items left after filtering, not all available mines.
            FoundCount.Set(Collection.Count);
            _prevOccupiedLocations = occupiedLocationIds;
        }
        
        virtual protected void SetCollection(UserReadGuard user) => Collection.Set(user, GetMines(user));
        /// <summary>
        /// Default filter keeps only mines that are not dynamic.
        /// </summary>
        virtual protected bool Filter(LocationNote note) => note.IsMine && !note.IsDynamicMine;

        protected IEnumerable<LocationItemContext> GetMines(UserReadGuard user)
        {
            var units = user.Units.FindInOccupatedLocationUnits();
            var notes = AppModel.LocationNotes.GetAvailableMines();
            // Sorts the list in place: mines occupied by this user come first, and within each
            // group nearer mines come first. For example, an own mine at distance 50 precedes a
            // free one at 10, and free mines at 10 and 30 keep that order.
            notes.Sort((a, b) =>
            {
                var ourA = a.OccupantUserId.HasValue && a.OccupantUserId.Value == user.Id;
                var ourB = b.OccupantUserId.HasValue && b.OccupantUserId.Value == user.Id;
                if (ourA && ourB || (!ourA && !ourB))
                    return user.MapPos.GetDistance(a.MapPos).CompareTo(user.MapPos.GetDistance(b.MapPos));
                if (ourA) return -1;
                return 1;
            });

            // The query is lazy, so the filters read the drop-down indices only when
            // Collection.Set enumerates it.
            return notes
                .Where(note => Filter(note) && CheckResourceType(note.MineInfo.TypeId) && CheckState(user, note))
                .Select(note => GetLocationContext(user, note, units));
        }
        
        /// <summary>
        /// Order must match CheckResourceType: index 1 uranium, 2 titanite, 3 money, 4 gold money,
        /// 5 biochips.
        /// </summary>
        protected virtual SmartIEnumerable<string> GetMenuTypes() => new[] {   AllTypes,
                                                                            "forms-radar-resourceType-uranium",
                                                                            "forms-radar-resourceType-titanite",
                                                                            "forms-radar-resourceType-money",
                                                                            "forms-radar-resourceType-goldMoney",
                                                                            "forms-radar-resourceType-biochips"}; 
        
        /// <summary>
        /// The first three entries line up with cases 0 to 2 of CheckState.
        /// </summary>
        private SmartIEnumerable<string> GetMenuStates(UserReadGuard user)
        {
            var res = new List<string>
            {
                "forms-radar-state-all",
                "forms-radar-state-free",
                "forms-radar-state-occupied"
            };
            res.AddRange(GetAdditionalStates(user));
            return res;
        }

        private void SetFilters()
        {
            DropDownMenuState.Index = CurrentMenuState;
            DropDownMenuTypes.Index = CurrentMenuType;
        }

        private bool CheckResourceType(int typeId)
        {
            // Mine types without a resource type are excluded even when all types are selected.
            var type = StaticData.Current.MineData.GetMineType(typeId).ResourceType;
            if (!type.HasValue)
                return false;

            switch (DropDownMenuTypes.Index)
            {
				case 0:
					return true;
				case 1:
					return type == ResourceTypeId.Uranium;
                case 2:
					return type == ResourceTypeId.Titanite;
				case 3:
					return type == ResourceTypeId.Money;
                case 4:
					return type == ResourceTypeId.GoldMoney;
				case 5:
					return type == ResourceTypeId.Biochips;
				default:
					return false;
			}
		}

	    private bool CheckState(UserReadGuard user, LocationNote note)
	    {
			switch (DropDownMenuState.Index)
			{
				case 0:
					return true;
				case 1:
					return note.OccupantUserId == null;
				case 2:
					return note.OccupantUserId != null;
				case 3:
					// Case 3 keeps mines whose occupant's alliance, looked up in
					// AppModel.UserNotes, equals the user's alliance.
					return note.OccupantUserId != null && user.Alliance.UserAllianceId != null && user.Alliance.UserAllianceId == AppModel.UserNotes[note.OccupantUserId.Value].AllianceId;
                default:
					return false;
            }
		}

        /// <summary>
        /// Applies the stored indices to the drop-downs, then marks dirty so the list is rebuilt
        /// with them.
        /// </summary>
        public void Set()
        {
            SetFilters();
            MarkAsDirty();
		}

		/// <summary>
		/// A note context is made when the user has no such location or no unit stands on it. If a
		/// unit does stand there, a location context is made that opens that unit.
		/// </summary>
		static private LocationItemContext GetLocationContext(UserReadGuard user, LocationNote note, IDictionary<long, Unit> ocuppedtedUnits)
		{
			var location = user.Locations[note.Id];
			if (location != null && !ocuppedtedUnits.ContainsKey(location.Id))
                return ContextUtils.Make<LocationItemContext, LocationNote>(user, note);
			return (location == null)
                ? ContextUtils.Make<LocationItemContext, LocationNote>(user, note)
                : ContextUtils.Make<LocationItemContext, Location>(user, location).SetUnitIdToOpen(ocuppedtedUnits[location.Id].UnitId); 
		}

        public void ResetCamera()
        {
            // Flipping the value, rather than setting a fixed one, makes every call a change.
            ResetVloc.Set(!ResetVloc.Value);
        }
		#endregion
	}
}
