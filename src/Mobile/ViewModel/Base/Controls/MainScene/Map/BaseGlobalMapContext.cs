/*
 * Drives the global map screen. It keeps a visible rect and a centre position for the normal map
 * and for the towers map, and turns rect changes into server map requests. Each reply is split
 * into observable sets of sectors, mines, towers, alliance cities and other players' units, while
 * raids and own units come from the local user model. Only one map request runs at a time: a call
 * during a pending request sets a dirty flag, and the finish handler replays it once. Alliance
 * city placement is switched on by EnableMode or the build button, which drive
 * ShowAllianceCityPlaces, ShowBuildButton and the empty-slot set refilled after each normal map
 * request.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map {

	using Core.ViewModel.Common.Contextes;
	using Core.ViewModel.Common.Contextes.Core;
	using Core.Model;
	using Core.Model.Common.Localization;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Common.SceneObjectTypes;
	using Core.Model.Gameplay.Locations;
	using Core.Model.Gameplay.Locations.Notes;
	using Core.Model.Gameplay.Map;
	using Core.Model.Gameplay.Map.Commands;
	using Core.Model.Gameplay.Quests.Completions;
	using Core.Model.Gameplay.Raids.Data;
	using Core.Model.Gameplay.Static;
	using Core.Model.Gameplay.Troops;
	using Core.Model.Gameplay.Units;
	using Core.Model.Gameplay.Units.Notes;
	using Core.Model.Gameplay.Users.Notes;
	using Core.Model.Network.GameServer;
	using Core.ViewModel;
	using Core.ViewModel.Common.Misc;
	using Core.ViewModel.Common.Navigation;
	using Forms.MailFriends;
	using Helpers;
	using Managers;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class BaseGlobalMapContext : RefreshableContext {

		/// <summary>
		/// Placement mode picked by EnableMode. In Build the button depends on alliance age and
		/// rights; in Replace it just follows ShowAllianceCityPlaces.
		/// </summary>
		public enum AllianceCityStates {
			Build,
			Replace
		}

		/// <summary>
		/// The building to place in the external slots mode: its type, status and id (-1 for one
		/// not built yet).
		/// </summary>
		public class ExternalBuildingParams {
			public bool Enable;
			public int TypeId;
			public int Status;
			public int Id;

			public ExternalBuildingParams() {
			}

			public ExternalBuildingParams(bool enable) {
				Enable = enable;
			}
		}

		public struct GlobalMapStates {

			public const int Normal = 0;

			public const int Towers = 1;

			/// <summary>
			/// The map opened from the bunker; TroopsSendingHelper leaves it for the normal map.
			/// </summary>
			public const int BunkerMap = 2;

		}

		/// <summary>
		/// Coordinate bound used by ValidatePosition and as the start of MaxCoordValue;
		/// MinCoordValue uses the negated literal.
		/// </summary>
		const int MaxValue = 50000;

		public readonly GlobalMapSquadAmountContext SquadAmount = new GlobalMapSquadAmountContext();

		/// <summary>
		/// True from StartHandler until FinishHandler of a map command; while true, RefreshMap only
		/// marks the map dirty.
		/// </summary>
		public readonly BoolProperty CommandExecuting = new BoolProperty();

		public readonly BoolProperty GlobalMapBusy = new BoolProperty();

		/// <summary>
		/// The normal and towers maps keep separate positions and rects; SetPosition and SetRect
		/// pick one by GlobalMapMode.
		/// </summary>
		public readonly MapPosProperty CurrentPosition = new MapPosProperty();

		public readonly MapPosProperty CurrentTowersPosition = new MapPosProperty();

		public readonly MapPosProperty UserPosition = new MapPosProperty();

		public readonly MapRectProperty CurrentRect = new MapRectProperty();

		public readonly MapRectProperty CurrentTowersRect = new MapRectProperty();

		public readonly IntProperty MinCoordValue = new IntProperty(-50000);

		public readonly IntProperty MaxCoordValue = new IntProperty(MaxValue);

		public readonly IntProperty GlobalMapMode = new IntProperty(GlobalMapStates.Normal);

		public readonly BoolProperty ShowAllianceCityPlaces = new BoolProperty();

		public readonly BoolProperty ShowBuildButton = new BoolProperty();

		/// <summary>
		/// Mirrors whichever of the two current positions belongs to the active mode, via
		/// OnChangeCurrentPosition.
		/// </summary>
		public readonly MapPosProperty MapCoordinates = new MapPosProperty();

		public readonly StringProperty RadarLabel = new StringProperty();

		/// <summary>
		/// Each set is keyed by the note's map id (alliance city places by UniqueKey); Units and
		/// OtherUnits build children through the overridable factories.
		/// </summary>
		public readonly ObservableSet<GlobalMapSectorContext, UserNote> Sectors;

		public readonly ObservableSet<GlobalMapLocationContext, LocationNote> Locations;

		public readonly ObservableSet<GlobalMapTowerLocationContext, LocationNote> TowerLocations;

		public readonly ObservableSet<GlobalMapRaidLocationContext, RaidLocation> Raids;

		public readonly ObservableSet<BaseGlobalMapUnitContext, Unit> Units;

		public readonly ObservableSet<BaseGlobalMapUnitContext, UnitNote> OtherUnits;

		public readonly ObservableSet<GlobalMapAllianceCityPlaceContext, GlobalMapAllianceCityPlaceContext.State> AllianceCityPlaces;

		public readonly ObservableSet<GlobalMapAllianceCityContext, LocationNote> AllianceCities;

		/// <summary>
		/// Set when a refresh is asked for while a request is pending; FinishHandler clears it and
		/// issues one more RefreshMap.
		/// </summary>
		bool _mapDirty;

		/// <summary>
		/// User map position at the last Refresh that requested the map; null until the first
		/// Refresh, which therefore always requests it.
		/// </summary>
		MapPos _mapPosition;
		/// <summary>
		/// Alliance city position at the last check; null means no city.
		/// </summary>
		MapPos _allianceCityPosition;

		/// <summary>
		/// Location ids held by own units at the previous RefreshDynamicLocations, diffed against
		/// the next list.
		/// </summary>
		List<long> _prevOccupiedLocations = new List<long>();

		/// <summary>
		/// Starts as Build, the first enum value, until EnableMode changes it.
		/// </summary>
		AllianceCityStates _currMode;

		/// <summary>
		/// Rect changes in either mode request map data; position changes only update
		/// MapCoordinates.
		/// </summary>
		public BaseGlobalMapContext() {

			Sectors = new ObservableSet<GlobalMapSectorContext, UserNote>((n) => n.GetMapId());
			Locations = new ObservableSet<GlobalMapLocationContext, LocationNote>((n) => n.GetMapId());
			TowerLocations = new ObservableSet<GlobalMapTowerLocationContext, LocationNote>((n) => n.GetMapId());
			Raids = new ObservableSet<GlobalMapRaidLocationContext, RaidLocation>((n) => n.GetMapId());
			Units = new ObservableSet<BaseGlobalMapUnitContext, Unit>((n) => n.GetMapId(), CrateMapUnitContext);
			OtherUnits = new ObservableSet<BaseGlobalMapUnitContext, UnitNote>((n) => n.GetMapId(), CreateMapUnitNoteContext);
			MapPosInputContext = new MapPosContext().Set(GoToPosition);
			AllianceCityPlaces = new ObservableSet<GlobalMapAllianceCityPlaceContext, GlobalMapAllianceCityPlaceContext.State>((state) => state.UniqueKey);
			AllianceCities = new ObservableSet<GlobalMapAllianceCityContext, LocationNote>((n) => n.GetMapId());

			CurrentRect.OnChange += RefreshMap;
			CurrentTowersRect.OnChange += RefreshMap;

			CurrentPosition.OnChange += OnChangeCurrentPosition;
			CurrentTowersPosition.OnChange += OnChangeCurrentPosition;
		}

		public event Action<GetTowersMapCmd> TowersLocationUpdated;

		/// <summary>
		/// Raised once a map reply has been applied.
		/// </summary>
		public event Action MapUpdated;

		public readonly MapPosContext MapPosInputContext;

		/// <summary>
		/// Alliance city places exist only on the normal map with the feature on and its static
		/// data loaded.
		/// </summary>
		bool CanShowClanCityPlaces {
			get {
				
				return GlobalMapMode == GlobalMapStates.Normal &&
				       AppModel.Settings.Features.AllianceCitiesEnabled &&
				       StaticData.Current.AllianceCityData != null;
			}
		}

		/// <summary>
		/// All eight sets, so clearing, enabling and disabling reach each one; a new set must be
		/// listed here too.
		/// </summary>
		IEnumerable<IObservableSet> ObservableSets {
			get {
				yield return Sectors;
				yield return Locations;
				yield return TowerLocations;
				yield return Raids;
				yield return Units;
				yield return OtherUnits;
				yield return AllianceCityPlaces;
				yield return AllianceCities;
			}
		}

		protected virtual BaseGlobalMapUnitContext CreateMapUnitNoteContext() {
			return new GlobalMapUnitNoteContext();
		}

		protected virtual BaseGlobalMapUnitContext CrateMapUnitContext() {
			return new GlobalMapUnitContext();
		}

		/// <summary>
		/// The build button stays unless hideAll is passed.
		/// </summary>
		public void HideAllianceCityPlaces(bool hideAll = false) {
			ShowAllianceCityPlaces.Set(false);
			AllianceCityPlaces.Set(null);
			if (hideAll) {
				ShowBuildButton.Set(false);
			}
		}

		public void SetPosition(MapPosStruct pos) {
			if (GlobalMapMode == GlobalMapStates.Normal) {
				CurrentPosition.Set(pos);
			} else {
				CurrentTowersPosition.Set(pos);
			}
		}

		public void SetRect(MapRectStruct rect) {
			if (GlobalMapMode == GlobalMapStates.Normal) {
				CurrentRect.Set(rect);
			} else {
				CurrentTowersRect.Set(rect);
			}
		}

		public void Clear() {
			foreach (var observableSet in ObservableSets) {
				observableSet.Clear();
			}
		}

		/// <summary>
		/// Children are enabled first, then RefreshMap, which returns early unless the context is
		/// enabled.
		/// </summary>
		protected override void OnEnabled() {

			foreach (var observableSet in ObservableSets) {
				observableSet.EnableChildren();
			}

			RefreshMap();
		}

		protected override void OnDisabled() {

			foreach (var observableSet in ObservableSets) {
				observableSet.DisableChildren();
			}

			HideAllMenus();
			HideAllianceCityPlaces();
		}

		protected override void Initialize(UserReadGuard user) {

			// Seeds the sectors with the user's own note, so their sector shows before any map
			// reply.
			Sectors.Set(new[] { AppModel.UserNotes[AppModel.UserId] });

			var sceneObjectType = StaticData.GetObjectType(SceneObjectTypeId.RadarBtn);
			if (sceneObjectType != null) {
				RadarLabel.Set(sceneObjectType.Name);
			}

			// Seeds the stored city position so the first Refresh reports a change only if the
			// city really moved or appeared.
			_allianceCityPosition = user.Alliance.City.MapPos;
		}

		/// <summary>
		/// Alliance events are watched only with alliance cities on, and tracked map updates only
		/// with the tracked map on.
		/// </summary>
		protected override void Subscribe(UserReadGuard user) {

			Subscriber.Enable(user.Raids.LocationsChanged);

			Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
			Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
			Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnMapPosChanged);

			if (AppModel.Settings.Features.AllianceCitiesEnabled) {
				Subscriber.Enable(user.Alliance.OnChanged);
				Subscriber.Enable(user.Alliance.City.OnChanged);
			}

			if (AppModel.Settings.Features.TrackedMap.Enabled) {
				Subscriber.Enable(AppModel.TrackedMap.MapUpdated);
			}
		}

		/// <summary>
		/// AllianceCityStateChanged must run once per pass because it overwrites the stored city
		/// position; calling it twice would lose the change.
		/// </summary>
		protected override void Refresh(UserReadGuard user) {

			UserPosition.Set(user.MapPos);
			ShowBuildButton.Set(ShowAllianceCityButton(user));

			var allianceCityChanged = AllianceCityStateChanged(user);

			if (allianceCityChanged) {
				HideAllianceCityPlaces();
			}

			FillRaidLocations(user);
			FillUnits(user);
			FillOtherUnits();

			// The map is requested on the first pass, when the user's position moves, or when the
			// alliance city appears, goes or moves.
			if (_mapPosition == null ||
			    !_mapPosition.Equals(user.MapPos) ||
			    allianceCityChanged) {
				RefreshMap();
				_mapPosition = user.MapPos;
			}

			RefreshDynamicLocations(user);
		}

		/// <summary>
		/// Presence flips are caught by the equality: a city that exists with no stored position
		/// gives true == true, and a city gone with a stored one gives false == false. If a city
		/// still exists, its position is compared. The current position is then stored in every
		/// case.
		/// </summary>
		bool AllianceCityStateChanged(UserReadGuard user) {
			
			var allianceCityStateChanged = user.Alliance.City.HasAllianceCity == (_allianceCityPosition == null);

			if (!allianceCityStateChanged && user.Alliance.City.HasAllianceCity) {
				allianceCityStateChanged = !user.Alliance.City.MapPos.Equals(_allianceCityPosition);
			}

			_allianceCityPosition = user.Alliance.City.MapPos;

			return allianceCityStateChanged;
		}

		/// <summary>
		/// Example: an alliance created 2.5 days ago with MinimalAllianceAgeDays 3 gives false, as
		/// does any alliance that already has a city or a user who is not the lead.
		/// </summary>
		bool ShowAllianceCityButton(UserReadGuard user) {
			
			switch (_currMode) {
				case AllianceCityStates.Replace:
					return ShowAllianceCityPlaces;
				
				case AllianceCityStates.Build:
					return !user.Alliance.City.HasAllianceCity &&
					       CanShowClanCityPlaces &&
					       HasPermissions(user, AllianceCityStates.Build) &&
					       (AppModel.ServerTime.UtcNow - user.Alliance.CreationTime).Value.TotalDays >=
					       StaticData.Current.AllianceCityData.MinimalAllianceAgeDays;
				
				default:
					return false;
			}
		}

		/// <summary>
		/// Example: previously occupied [1, 2], now [2, 3]. Id 3 is fetched with
		/// GetOwnLocationsCmd. Id 1, plus every location note cached inside the current rect, is
		/// re-fetched with GetLocationNotesCmd, whose mines replace Locations.
		/// </summary>
		public void RefreshDynamicLocations(UserReadGuard user) {
			var occupiedLocations = user.Units.FindOccupatedLocationIds();

			// When the lists match, nothing is requested and the stored list stays.
			if (LocationsHelper.IsEqual(_prevOccupiedLocations, occupiedLocations)) {
				return;
			}

			var newOccupied = occupiedLocations.Except(_prevOccupiedLocations).ToList();
			var clear = _prevOccupiedLocations.Except(occupiedLocations).ToList();

			if (newOccupied.Count > 0) {
				new GetOwnLocationsCmd(newOccupied)
					.IfFinished(MarkAsDirty)
					.Execute();
			}

			if (clear.Count > 0) {
				// With no current rect only the freed ids are re-fetched.
				var rect = CurrentRect.GetRect();

				var prevOccupied = rect != null ? AppModel.LocationNotes.GetByMapRect(rect) : null;

				if (prevOccupied != null) {
					foreach (var ln in prevOccupied) {
						if (!clear.Contains(ln.Id)) {
							clear.Add(ln.Id);
						}
					}
				}

				new GetLocationNotesCmd(clear)
					.IfOk(OkMinesHandler)
					.IfFinished(MarkAsDirty)
					.Execute();
			}

			// Stored after the commands start, so the next call diffs against this list.
			_prevOccupiedLocations = occupiedLocations;
		}

		/// <summary>
		/// Shows the places and the button at once; the slots themselves are filled by
		/// FillEmptySlots after the next normal map request.
		/// </summary>
		public void EnableMode(AllianceCityStates state) {

			ShowAllianceCityPlaces.Set(true);
			ShowBuildButton.Set(true);

			_currMode = state;
		}

		public virtual void ShowTeleport() { }

		/// <summary>
		/// The external slots placement mode of the map; Enable false leaves it. The map that has
		/// external slots overrides this.
		/// </summary>
		public virtual void ChangeExternalSlotsMode(ExternalBuildingParams param) { }

		/// <summary>
		/// Does nothing while the app is inactive or the context disabled. The normal map requests
		/// data for its rect, skipping zero-area rects; the towers map sends GetTowersMapCmd.
		/// </summary>
		public void RefreshMap() {

			if (!AppModel.IsActive) {
				return;
			}

			if (!Enabled) {
				return;
			}

			// Example: two rect changes during a pending request. The first sets the flag, the
			// second sees it and returns, and FinishHandler sends a single request for the latest
			// rect.
			if (_mapDirty || CommandExecuting) {
				_mapDirty = true;
				return;
			}

			if (GlobalMapMode == GlobalMapStates.Normal) {

				var currentRect = CurrentRect.Value;
				if (currentRect.Square() <= 0) {
					return;
				}

				var rect = CurrentRect.GetRect();

				AppModel.Map.CreateMapCmd(rect)
					.IfRequestStart(OnCmdRequest)
					.IfStarting(StartHandler)
					.IfOk(OKHandler)
					.IfFinished(cmd => {
						FinishHandler(cmd);
						// Slots are filled for the rect that was requested, captured here, not for
						// a rect set since.
						FillEmptySlots(rect);
					})
					.Execute();

				// Raids come from the user model, so they are refilled right away rather than on
				// the reply.
				using (var user = AppModel.ReadUser()) {
					FillRaidLocations(user);
				}


			} else if (GlobalMapMode == GlobalMapStates.Towers) {

				var currentTowersRect = CurrentTowersRect.Value;
				if (currentTowersRect.Square() > 0) {
					new GetTowersMapCmd(CurrentTowersRect.GetRect())
						.IfStarting(StartHandler)
						.IfOk(OKTowersHandler)
						.IfFinished(FinishHandler)
						.Execute();
				}
			}
		}

		/// <summary>
		/// Filters by the normal map rect even when called in towers mode.
		/// </summary>
		void FillRaidLocations(UserReadGuard user) {

			var raidLocations = user.Raids
				.FilterLocations(CurrentRect);

			Raids.Set(raidLocations);
		}

		/// <summary>
		/// Takes moving units with a target user that either carry troops not ordered to the bunker
		/// or carry a trading payload; &amp;&amp; binds before ||.
		/// </summary>
		protected virtual void FillUnits(UserReadGuard user) {

			var units = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving,
				UnitFilterOwnerId.Any, TroopsOrderId.All);

			var unitsOut = units.Where(unit =>
				unit.TargetUserId != 0 &&
				(unit.TroopsPayload != null && unit.TroopsPayload.Order != TroopsOrderId.Bunker || unit.TradingPayload != null));

			Units.Set(unitsOut);

		}

		void FillOtherUnits() {
			if (AppModel.Settings.Features.TrackedMap.Enabled) {
				FillOtherUnits(AppModel.UnitNotes.GetByMapRect(CurrentRect.GetRect()));
			}
		}

		/// <summary>
		/// Keeps only units of other players not aimed at the user and not yet arrived.
		/// </summary>
		void FillOtherUnits(IEnumerable<UnitNote> notes) {
			//games back api sends back self notes too
			OtherUnits.Set(notes?.Where(note => note.OwnerUserId != AppModel.UserId && note.TargetUserId != AppModel.UserId && note.Arrival > AppModel.ServerTime.UtcNow));
		}

		void StartHandler(WrapperCmd<MapRect, MapOutput> c) {
			CommandExecuting.Set(true);
		}

		/// <summary>
		/// The command argument is unused, so RefreshNormalMap passes null.
		/// </summary>
		void FinishHandler(WrapperCmd<MapRect, MapOutput> c) {
			CommandExecuting.Set(false);

			if (!_mapDirty) {
				return;
			}

			_mapDirty = false;
			RefreshMap();
		}

		/// <summary>
		/// Before the reply arrives, shows cached sectors for the requested rect, one per map
		/// position.
		/// </summary>
		void OnCmdRequest(WrapperCmd<MapRect, MapOutput> c) {
			Sectors.Set(AppModel.UserNotes.GetByMapRect(c.Dto).Distinct(new GlobalMapSectorsHelper.UserNoteMapPosComparer()));
		}

		/// <summary>
		/// Replaces the sets from the reply, dropping notes without a position and splitting
		/// location notes into mines, towers and cities.
		/// </summary>
		protected virtual void OKHandler(WrapperCmd<MapRect, MapOutput> c) {

			Sectors.Set(c.ResultDto.UserNotes?.Where(un=>un.MapPos!=null).Distinct(new GlobalMapSectorsHelper.UserNoteMapPosComparer()));
			Locations.Set(c.ResultDto.LocationNotes?.Where(ln => ln.MapPos != null && ln.IsMine));
			TowerLocations.Set(c.ResultDto.LocationNotes?.Where(ln => ln.MapPos != null && ln.IsTower));
			AllianceCities.Set(c.ResultDto.LocationNotes?.Where(ln => ln.MapPos != null && ln.IsCity));

			if (AppModel.Settings.Features.TrackedMap.Enabled) {
				FillOtherUnits(c.ResultDto.UnitNotes);
			}

			MapUpdated?.Invoke();
		}

		/// <summary>
		/// Example: (-60000, 10, 40000, 70000) becomes (-50000, 10, 40000, 50000).
		/// </summary>
		static MapRect ValidatePosition(MapRect rect) {

			var validated = new MapRect(
				Math.Max(rect.X1, -MaxValue),
				Math.Max(rect.Y1, -MaxValue),
				Math.Min(rect.X2, MaxValue),
				Math.Min(rect.Y2, MaxValue)
			);

			return validated;
		}

		/// <summary>
		/// With places hidden an empty sequence is set, clearing any shown slots.
		/// </summary>
		void FillEmptySlots(MapRect rect) {

			var emptySlots = ShowAllianceCityPlaces 
				? AppModel.Map.GetAllianceCityMap(ValidatePosition(rect)) 
				: Enumerable.Empty<MapPos>();

			AllianceCityPlaces.Set(emptySlots.Select(position => new GlobalMapAllianceCityPlaceContext.State(position)));
		}
		
		/// <summary>
		/// A lead may build or replace; other members may only replace, and only with city
		/// permissions.
		/// </summary>
		static bool HasPermissions(UserReadGuard user, AllianceCityStates state) {
			
			if (!user.Alliance.HasAlliance) {
				return false;
			}

			if (user.Alliance.IsAllianceLead) {
				return true;
			}

			return state == AllianceCityStates.Replace && user.Alliance.City.HasCityPermissions();
		}

		/// <summary>
		/// A reply that arrives after switching back to the normal map is dropped. The cast holds
		/// because only GetTowersMapCmd uses this handler.
		/// </summary>
		void OKTowersHandler(WrapperCmd<MapRect, MapOutput> c) {

			if (GlobalMapMode != GlobalMapStates.Towers) {
				return;
			}

			TowerLocations.Set(c.ResultDto.LocationNotes?.Where(ln => ln.MapPos != null && ln.IsTower));
			AllianceCities.Set(c.ResultDto.LocationNotes?.Where(ln => ln.MapPos != null && ln.IsCity));

			TowersLocationUpdated?.Invoke((GetTowersMapCmd) c);
		}

		/// <summary>
		/// Locations are replaced only when the reply holds at least one mine; an empty or
		/// mine-less reply leaves them.
		/// </summary>
		void OkMinesHandler(IGameCmd cmd) {
			var getLocationNotesCmd = (GetLocationNotesCmd) cmd;

			var notes = getLocationNotesCmd.Response.Dto;

			if (notes == null) {
				return;
			}

			var mines = new List<LocationNote>();
			foreach (var ln in notes) {
				if (ln.IsMine && ln.MapPos != null) {
					mines.Add(ln);
				}
			}

			if (mines.Count > 0) {
				Locations.Set(mines);
			}
		}

		void OnChangeCurrentPosition() {
			MapCoordinates.Set(GlobalMapMode == GlobalMapStates.Normal ? CurrentPosition : CurrentTowersPosition);
		}

		/// <summary>
		/// Unlike RefreshMap, it sets no OK handler and does not check CommandExecuting; onFinished
		/// runs after FinishHandler, which may start a deferred refresh.
		/// </summary>
		void RefreshNormalMap(MapRect rect, Action onFinished) {

			AppModel.Map.CreateMapCmd(rect)
				.IfStarting(StartHandler)
				.IfFinished(cmd => {
					FinishHandler(null);
					onFinished?.Invoke();
				})
				.Execute();
		}

		/// <summary>
		/// Looks up free places in the enlarged rect and moves to the nearest one, or tells the
		/// user there are none.
		/// </summary>
		void GoToNearest(MapRect rect) {
			var allianceCityPlaces = AppModel.Map.GetAllianceCityMap(rect);
			var nearestPlace = GetNearestPlace(allianceCityPlaces);

			if (nearestPlace != null) {
				GoToPosition(nearestPlace.X, nearestPlace.Y);
			} else {
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("globalMap-places-hasntAnyPlaces"),
					DialogResult.Ok);
			}
		}

		/// <summary>
		/// Linear scan with a strict comparison, so the first of equally distant places wins;
		/// returns null for no places.
		/// </summary>
		MapPos GetNearestPlace(IEnumerable<MapPos> places) {
			
			MapPos nearestPlace = null;
			var minDist = double.MaxValue;
			
			foreach (var allianceCityPlace in places) {
				
				var dist = allianceCityPlace.GetDistance(CurrentPosition.GetPos());
				
				if (dist >= minDist) {
					continue;
				}

				minDist = dist;
				nearestPlace = allianceCityPlace;
			}

			return nearestPlace;
		}

		public virtual void ShowUnitInfo(BaseGlobalMapUnitContext context) { }

		public virtual void HideOtherInfo() { }

		/// <summary>
		/// Hiding in Replace mode also hides the button. Showing needs the normal map and Build
		/// rights, so only a lead sees places. Slots are refilled either way.
		/// </summary>
		public void OnSwitchBuildStateClick() {
			
			if (ShowAllianceCityPlaces) {
				if (_currMode == AllianceCityStates.Replace) {
					ShowBuildButton.Set(false);
				}

				ShowAllianceCityPlaces.Set(false);
			} else if (CanShowClanCityPlaces) {
				
				using (var user = AppModel.ReadUserOrUseCurrent()) {
					ShowAllianceCityPlaces.Set(HasPermissions(user, AllianceCityStates.Build));
				}
			}
			
			FillEmptySlots(CurrentRect.GetRect());
		}

		/// <summary>
		/// Runs only on the normal map; the rect is widened by a city block so nearby places count.
		/// </summary>
		public void OnGoToNearestAllianceCityPlace() {
			if (GlobalMapMode != 0) {
				return;
			}

			var rect = CurrentRect.AddArea(StaticData.Current.AllianceCityData.CityBlockSize);

			RefreshNormalMap(rect, () => GoToNearest(rect));
		}

		/// <summary>
		/// Both positions are set so either map opens at home.
		/// </summary>
		public void OnGoHomeClick() {
			MapPos pos;

			using (var user = AppModel.ReadUser()) {
				pos = user.MapPos?.Clone();
			}

			if (pos == null) {
				return;
			}

			CurrentPosition.Set(pos);
			CurrentTowersPosition.Set(pos);

			HideOtherInfo();
		}

		/// <summary>
		/// Moves the normal map to a default-constructed position.
		/// </summary>
		public void OnGoToDemoUserClick() {
			CurrentPosition.Set(new MapPosStruct());
		}

		public void OnNotes() {
			if (!AppModel.IsActive) {
				return;
			}

			HideAllianceCityPlaces();

			AppViewModel.Forms.Open(FormType.MailFriendsForm,
				new MailFriendsContext.State {
					FilterType = MailFriendsContext.FriendsFilterType.All
				});
		}

		public void OnGoToButtonClick() {
			MapPosInputContext.OnShowHide();
			HideOtherInfo();
		}

		public void OnRadarButtonClick() {
			if (!AppModel.IsActive) {
				return;
			}

			HideAllianceCityPlaces();

			AppViewModel.Forms.Open(FormType.RadarForm);
		}

		public void OnSwitchModeClick() {
			AppViewModel<TransitionModifiersManager>.Impl.RunWithTransitionModifiers(InvertMapMode);
		}

		public void OnGoMapOwnSector() {
			AppViewModel<TransitionModifiersManager>.Impl.RunWithTransitionModifiers(() => {
				InvertMapMode();
				AppViewModel<MainSceneManager>.Impl.OpenMap();
			});
		}

		/// <summary>
		/// Going to towers copies the position and tries to complete the open-towers quest. Going
		/// back clears towers and cities, which the next normal reply refills, and restores the
		/// towers position.
		/// </summary>
		public void InvertMapMode() {
			
			HideAllianceCityPlaces();
			HideOtherInfo();

			switch (GlobalMapMode.Value) {
				case GlobalMapStates.Normal:
					CurrentTowersPosition.Set(CurrentPosition);
					GlobalMapMode.Set(GlobalMapStates.Towers);

					using (var user = AppModel.ReadUser()) {
						QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenTowersMap);
					}
					
					break;

				case GlobalMapStates.Towers:

					TowerLocations.Set(null);
					AllianceCities.Set(null);

					CurrentPosition.Set(CurrentTowersPosition);
					GlobalMapMode.Set(GlobalMapStates.Normal);

					break;
			}
		}

		public void HideAllMenus() {

			foreach (var type in PopupTypesHelper.GlobalMapPopupTypes) {
				AppViewModel.Popups.Close(type);
			}

			HideOtherInfo();
		}

		/// <summary>
		/// Called by the coordinate input context set in the constructor; routes through
		/// SetPosition for the active mode.
		/// </summary>
		protected virtual void GoToPosition(int x, int y) {
			SetPosition(new MapPosStruct(x, y));
		}
	}
}
