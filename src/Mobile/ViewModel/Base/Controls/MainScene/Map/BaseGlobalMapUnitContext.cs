/*
 * Base view-model for a unit marker on the global map: it holds bindable properties for the unit's
 * route, action label, owner avatar and remaining time, which subclasses fill through the
 * protected setters. Subclasses override one Set overload and OnRefresh to build a
 * UnitStaticState. SetDynamicState reads that state's TargetType together with Location and
 * RaidLocation, so the static state must be set before it runs. On each normalized refresh, and
 * when the menu opens, the time from GetProgressLeftTime is formatted into LeftTime. The
 * show-target and show-enemy handlers choose one end of the stored route and open the map there.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Mines;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map {
	public partial class BaseGlobalMapUnitContext : GlobalMapItemContext, IKeyAdapter, ISettableContext<UnitNote>, ISettableContext<Unit> {
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Starts with a no-op handler, so raising it works with no subscribers; true is sent for
		/// the left info panel and false for the right.
		/// </summary>
		public event Action<bool> ShowInfo = val => { };
		public readonly BoolProperty ShowTroopsButton = new BoolProperty();
		public readonly StringProperty Text = new StringProperty();
		/// <summary>
		/// SetDynamicState and both map-opening handlers read Value without a null check, so this
		/// must be set before any of them run.
		/// </summary>
		public readonly Property<UnitStaticState> CurrentStaticState = new Property<UnitStaticState>();
		public readonly Property<UnitDynamicState> CurrentDynamicState = new Property<UnitDynamicState>();
		public readonly FloatProperty LeftStartTime = new FloatProperty();
		public readonly FloatProperty StartValue = new FloatProperty();
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly StringProperty LeftTime = new StringProperty();
		public readonly StringProperty OwnerName = new StringProperty();
		public readonly StringProperty ActionType = new StringProperty();
		/// <summary>
		/// Holds 0, 1 or 2, the group SetActionTypeIndex picks for the unit type.
		/// </summary>
		public readonly IntProperty ActionTypeIndex = new IntProperty();
		public readonly AvatarContext Avatar = new AvatarContext();

		public enum UnitType {
			Robbery,
			Intelligence,
			Reinforcement,
			Caravan,
			Return,
			Harvester,
		}

		public enum MapTargetType {
			None,
			Location,
			RaidLocation,
			Tower,
			OtherUser,
			You,
			AllianceCity,
		}

		public class UnitStaticState {
			public Troops Troops;

			public string FromName;
			public string ToName;
			public MapPosStruct FromMapPos;
			public MapPosStruct ToMapPos;
			public MapTargetType TargetType;
			public MineKindId MineKindId;
			public RaidLocationTypeId RaidLocationTypeId;
			public bool IsShowLine = true;

			public bool IsDefensiveRaidLocation;
			public bool IsStoryMission;
			public bool IsAttacking;
			public UnitType UnitType;
			public TroopsOrderId TroopsOrderId;
		}

		public class UnitDynamicState {
			public bool IsForwardDirection;
			public bool IsInversingDirection;
			public bool IsDestroyedRaidLocation;
			public int Level;
			public bool IsDynamicMine;
		}

		private long _unitId;
		public long UnitId {
			get { return _unitId; }
			protected set {
				// The event fires before the field is updated, so a handler that reads UnitId
				// still sees the old id.
				if(_unitId != value && UnitIdChanged != null) {
					UnitIdChanged();
				}
				_unitId = value;
			}
		}

		public MapId Key { get; protected set; }
		public long OwnerUserId { get; protected set; }
		public long TargetId { get; protected set; }
		public MapObjectTypeId TargetTypeId { get; private set; }

		protected LocationNote Location;
		protected RaidLocation RaidLocation;
		protected UserNote OtherUserNote;

		/// <summary>
		/// Each marker kind supports the Set of its own data; the other one throws.
		/// </summary>
		public virtual void Set(UnitNote value) {
			throw new NotSupportedException();
		}

		public virtual void Set(Unit value) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// The marker kinds fill their states here.
		/// </summary>
		protected override void OnRefresh(UserReadGuard user) {
		}

		protected override void Subscribe(UserReadGuard user) {
			Subscriber.EnableOnNormalized(user);
		}

		protected override void OnDisabled() {
			base.OnDisabled();
			// Raised after the base disable logic has run.
			if(OnContextDisabled != null) {
				OnContextDisabled();
			}
		}

		public event Action UnitIdChanged = () => { };

		public event Action OnContextDisabled = () => { };

		protected override void RefreshOnNormalized(UserReadGuard user) {
			// Only the remaining-time text is recomputed on each normalized refresh; the static
			// and dynamic states are left as they are.
			SetProgress(user);
		}

		private void SetProgress(UserReadGuard user) {
			SetProgress(GetProgressLeftTime(user));
		}

		protected virtual TimeSpan GetProgressLeftTime(UserReadGuard user) {
			// Returns a zero span, so a marker kind that does not override this shows zero time
			// left.
			return default(TimeSpan);
		}

		private void SetProgress(TimeSpan time) {
			// Joins the localized label and the formatted span with one space between them.
			LeftTime.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-globalMapUnitInfo-timeLeft"), FormatHelper.GetDateTimeString(time, DateFormatModes.Full, false, false, false, false)));
		}

		public void Invalidate() {
			MarkAsDirty();
		}

		protected void SetAvatar(long ownerId) {
			// If no note exists for the id, a null user is passed to the avatar and OwnerName is
			// set to an empty string.
			var user = AppModel.UserNotes[ownerId];
			Avatar.Set(user);
			OwnerName.Set(user == null ? string.Empty : user.SectorName);
		}

		protected string GetActionType(bool isAttack, UnitType unitType) {
			// An attack always gives the attack key whatever the type; otherwise the lower-cased
			// enum name is used, e.g. Caravan gives "controls-unit-orderType-caravan".
			return isAttack
					   ? "controls-unit-orderType-attack"
					   : string.Format("controls-unit-orderType-{0}", unitType.ToString().ToLower());
		}

		protected virtual void SetActionType(bool isAttack, UnitType unitType) {
			var actionType = GetActionType(isAttack, unitType);
			ActionType.SetLocalizedValue(actionType);

			SetActionTypeIndex(unitType);
		}

		private void SetActionTypeIndex(UnitType unitType) {
			// Robbery and Harvester give 0, Intelligence 1, and Reinforcement, Caravan and Return
			// 2; every named type is handled, so only an out-of-range cast value reaches the
			// throw.
			switch(unitType) {
			case UnitType.Robbery:
			case UnitType.Harvester:
				ActionTypeIndex.Set(0);
				break;
			case UnitType.Intelligence:
				ActionTypeIndex.Set(1);
				break;
			case UnitType.Reinforcement:
			case UnitType.Caravan:
			case UnitType.Return:
				ActionTypeIndex.Set(2);
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		protected void SetText(bool isTrading, bool isTargetYou, bool isReinforcement) {
			// A target other than you gives showTarget. When you are the target,
			// showAttackerCaravan is used unless the unit is trading and not a reinforcement; in
			// that case the showAttaker key is used.
			Text.SetLocalizedValue(!isTargetYou ? "controls-globalMapUnitInfo-showTarget" : (!isTrading || isReinforcement) ? "controls-globalMapUnitInfo-showAttackerCaravan" : "controls-globalMapUnitInfo-showAttaker");
		}

		protected void SetDynamicState(bool isForwardDirection, bool isInversingDirection) {
			var dynamicState = new UnitDynamicState
			{
				IsForwardDirection = isForwardDirection,
				IsInversingDirection = isInversingDirection,
				IsDestroyedRaidLocation = CurrentStaticState.Value.TargetType == MapTargetType.RaidLocation && RaidLocation != null && RaidLocation.Closed,
				IsDynamicMine = Location != null && Location.IsDynamicMine,
			};
			// Level is filled only for towers and alliance cities and stays 0 for other targets or
			// when Location is null.
			if(CurrentStaticState.Value.TargetType == MapTargetType.Tower) {
				dynamicState.Level = Location == null ? 0 : Location.TowerInfo.Level;
			} else if(CurrentStaticState.Value.TargetType == MapTargetType.AllianceCity) {
				dynamicState.Level = Location == null ? 0 : Location.CityInfo.Level;
			}
			CurrentDynamicState.Set(dynamicState);
		}


		protected void SetProgressStartData(float leftSeconds, float val) {
			LeftStartTime.Set(leftSeconds);
			StartValue.Set(val);
		}

		protected void SetTargetTypeId(MapObjectTypeId typeId) {
			TargetTypeId = typeId;
		}

		protected static MapPosStruct GetUserMapPos(UserReadGuard user) {
			return new MapPosStruct(user.MapPos);
		}

		protected static MapPosStruct GetOtherUserMapPos(UserNote note) {
			return new MapPosStruct(note.MapPos);
		}

		public override void OpenMenu() {
			// The menu marks the context dirty and resubscribes, then sets the time text at once
			// so the popup shows a current value before the next refresh.
			MarkAsDirtyAndResubscribe();
			// The read guard is disposed as soon as the text has been set.
			using(var user = AppModel.ReadUserOrUseCurrent()) {
				SetProgress(user);
			}
			AppViewModel.Popups.Open(PopupType.GlobalMapUnitMenuPopup, this);
		}

		public virtual void CloseMenu() {
		}

		private void RaiseShowInfo(bool val) {
			if(ShowInfo != null) {
				ShowInfo(val);
			}
		}

		public void OnShowLeftInfo() {
			RaiseShowInfo(true);
		}

		public void OnShowRightInfo() {
			RaiseShowInfo(false);
		}

		public void OnShowTarget() {
			// When IsForwardDirection is false the map opens at FromMapPos, otherwise at ToMapPos.
			AppViewModel<MainSceneManager>.Impl.OpenMap(!CurrentDynamicState.Value.IsForwardDirection ? CurrentStaticState.Value.FromMapPos : CurrentStaticState.Value.ToMapPos, 0);
		}

		public void OnShowEnemy() {
			// For a caravan the map opens at ToMapPos; for every other unit type it opens at
			// FromMapPos.
			AppViewModel<MainSceneManager>.Impl.OpenMap(CurrentStaticState.Value.UnitType == UnitType.Caravan ? CurrentStaticState.Value.ToMapPos : CurrentStaticState.Value.FromMapPos, 0);
		}
	}
}
