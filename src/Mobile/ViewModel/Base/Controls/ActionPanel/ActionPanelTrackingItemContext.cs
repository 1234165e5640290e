/*
 * A view-model for one tracking slot of the action panel. It picks, for the chosen state (own
 * outgoing, own incoming, enemy, allied support), the moving troop unit that will arrive soonest.
 * It shows that unit's progress, time left, badges and order kind, and offers at most one action
 * button (cancel, back, boost or shield). Set chooses the state and title. Refresh then queries
 * matching units, stores the soonest one in _currentUnit, fills the badges and order, and calls
 * RefreshOnNormalized, which recomputes the time-dependent fields and Action. The click handlers
 * act on _currentUnit and Action as the last refresh left them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelTrackingItemContext : RefreshableContext, ISettableContext<ActionPanelTrackingItemContext.States>
	{
		/// <summary>
		/// Mirrors _state as an int for binding; the value is the enum member's position in States.
		/// </summary>
		public readonly IntProperty State = new IntProperty();
		/// <summary>
		/// Holds an ActionTypes value as an int; the private Action property casts to and from it.
		/// </summary>
		public readonly IntProperty ActionType = new IntProperty();
		public readonly BoolProperty NoUnits = new BoolProperty();
		/// <summary>
		/// Holds a UnitOrders value as an int. It is set only when a unit is found and its payload
		/// matches a case, otherwise it keeps its previous value.
		/// </summary>
		public readonly IntProperty UnitOrder = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty MainBadgeText = new StringProperty();
		public readonly StringProperty IntelligenceBadgeText = new StringProperty();
		public readonly StringProperty RaidLocationBadgeText = new StringProperty();
		public readonly StringProperty CaravansBadgeText = new StringProperty();
		/// <summary>
		/// In FromSector state, a UnitsFromSectorConsistType value; in the other states 0, which is
		/// OnlyReinforcement by position.
		/// </summary>
		public readonly IntProperty UnitsFromSectorTypeId = new IntProperty();
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly StringProperty TimeLeft = new StringProperty();
		public readonly BoolProperty ShowButton = new BoolProperty();
		/// <summary>
		/// Gold price of an instant return. It is written only when Action is BoostWithCrystals,
		/// and reset to 0 by Refresh when no unit is found or the unit is the user's own and moving
		/// forward.
		/// </summary>
		public readonly IntProperty BoostCost = new IntProperty();

		private States _state;
		/// <summary>
		/// The soonest-arriving unit from the last Refresh, or IsNull when none matched; it is
		/// resolved with Get(user) inside a read guard.
		/// </summary>
		private UserRef<Unit> _currentUnit;
		private UserRef<SceneObject> _commandCenterRef;
		/// <summary>
		/// Margin of 3 seconds: own-forward actions and the shield are offered only while more than
		/// this remains, and the back popup's deadline is this much before arrival.
		/// </summary>
		private readonly TimeSpan _safeEndTime = TimeSpan.FromSeconds(3);

		private ActionTypes Action
		{
			get { return (ActionTypes) ActionType.Value; }
			set { ActionType.Set((int) value); }
		}

		/// <summary>
		/// Refresh and SetBadges read _state, so the state chosen here decides which units are
		/// listed and which badges are filled.
		/// </summary>
		public void Set(States state)
		{
			_state = state;
			State.Set((int) _state);
			switch (_state)
			{
				case States.FromSector:
					Name.SetLocalizedValue("controls-actionPanel-tracking-order_FromSector");
					break;
				case States.ToSector:
					Name.SetLocalizedValue("controls-actionPanel-tracking-order_ToSector");
					break;
				case States.Enemies:
					Name.SetLocalizedValue("controls-actionPanel-tracking-order_Enemies");
					break;
				case States.Support:
					Name.SetLocalizedValue("controls-actionPanel-tracking-order_Supporters");
					break;
			}
		}

		#region Context

		protected override void Initialize(UserReadGuard user)
		{
			const int commandCenterBuildingType = 110;
			// FirstOrDefault yields null when the sector has no building of this type;
			// OnCommandCenterOpenClick checks _commandCenterRef.IsNull before opening the form.
			var commandCenter = user.Sector.GetBuildingsByType(commandCenterBuildingType).FirstOrDefault();
			_commandCenterRef = new UserRef<SceneObject>(user, commandCenter);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);
			Subscriber.EnableOnNormalized();
		}

		/// <summary>
		/// Recomputes the values that change with time. With no current unit it zeroes progress,
		/// clears the time and sets Action to None.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if (_currentUnit.IsNull)
			{
				Progress.Set(0);
				TimeLeft.Set(string.Empty);
				Action = ActionTypes.None;
				return;
			}
			var unit = _currentUnit.Get(user);
			// The unit's Progress is divided by 100, so 45 becomes 0.45; a missing value gives 0.
			Progress.Set(unit.Progress.HasValue ? unit.Progress.Value / 100f : 0);
			TimeLeft.Set(unit.LeftTime.HasValue ? FormatHelper.GetDateTimeString(unit.LeftTime.Value,
				DateFormatModes.Short) : string.Empty);
			// The button shows only while a positive time is left.
			ShowButton.Set(unit.LeftTime.HasValue && unit.LeftTime.Value.TotalMilliseconds > 0);
			// Recomputed on every call because GetActionType compares against the current server
			// time, both for the 3-second margin and for the cancellation period.
			Action = GetActionType(user);
			if (Action == ActionTypes.BoostWithCrystals)
			{
				BoostCost.Set((int) user.Shop.GetInstantUnitReturnPrice(_currentUnit.Get(user)).GoldMoney);
			}
		}

		protected override void Refresh(UserReadGuard user)
		{
			// The Any filters stay in place only if _state matches none of the cases below.
			var unitState = UnitFilterStateId.Any;
			var unitOwner = UnitFilterOwnerId.Any;
			switch (_state)
			{
				case States.FromSector:
					unitState = UnitFilterStateId.Outgoing;
					unitOwner = UnitFilterOwnerId.ThisUser;
					break;
				case States.ToSector:
					unitState = UnitFilterStateId.Incoming;
					unitOwner = UnitFilterOwnerId.ThisUser;
					break;
				case States.Enemies:
					unitState = UnitFilterStateId.Moving;
					unitOwner = UnitFilterOwnerId.Enemy;
					break;
				case States.Support:
					unitState = UnitFilterStateId.Incoming;
					unitOwner = UnitFilterOwnerId.Ally;
					break;
			}
			// Troop units; GetUnits leaves out other users' scouts, so enemy tracking counts attacks
			// only, while the other states also include own scouts.
			var unitType = UnitFilterTypeId.Troops;
			var units = user.Units.GetUnits(unitType, unitState, unitOwner, TroopsOrderId.All);
			// Null entries and units without LeftTime are skipped, and the smallest LeftTime wins:
			// with 2 and 5 minutes left, the 2-minute unit is picked. The badges still use the
			// full units list.
			var processedUnit = units.Where(x => x != null && x.LeftTime.HasValue).OrderBy(x => x.LeftTime.Value)
				.FirstOrDefault();
			_currentUnit = new UserRef<Unit>(user, processedUnit);
			SetBadges(user, units);
			NoUnits.Set(processedUnit == null);
			// A crystal boost is only ever chosen for units moving back, so the cost is cleared
			// when there is no unit or the unit is the user's own and moving forward.
			if (processedUnit == null
				|| (processedUnit.StateMovingForward != null && processedUnit.OwnerUserId == AppModel.UserId))
			{
				BoostCost.Set(0);
			}
			if (processedUnit == null)
			{
				return;
			}
			// A trading payload takes precedence over a troops payload.
			if (processedUnit.TradingPayload != null)
			{
				UnitOrder.Set((int) UnitOrders.TradingSupport);
			}
			else if (processedUnit.TroopsPayload != null)
			{
				// A unit that is moving back, or has a Return order, is shown as returning
				// whatever its original order was.
				if (processedUnit.StateMovingBack != null || (processedUnit.TroopsPayload.Order == TroopsOrderId.Return))
				{
					UnitOrder.Set((int) UnitOrders.TroopsReturn);
				}
				else
				{
					// Orders not listed here leave UnitOrder unchanged.
					switch (processedUnit.TroopsPayload.Order)
					{
						case TroopsOrderId.Attack:
						case TroopsOrderId.Robbery:
							UnitOrder.Set((int) UnitOrders.Attack);
							break;
						case TroopsOrderId.Occupation:
							UnitOrder.Set((int) UnitOrders.Occupation);
							break;
						case TroopsOrderId.Intelligence:
							UnitOrder.Set((int) UnitOrders.Intelligence);
							break;
						case TroopsOrderId.Reinforcement:
							UnitOrder.Set((int) UnitOrders.Reinforcement);
							break;
					}
				}
			}

			// Fills progress, time and Action for the newly chosen unit at once, instead of
			// waiting for the next normalized tick.
			RefreshOnNormalized(user);
		}

		#endregion

		#region Private

		/// <summary>
		/// Decision order. A canceling unit gets None. Another user's unit gets Shield, if more
		/// than 3 seconds remain and a full shield can be used. An own unit moving forward with
		/// time to spare gets Cancel, Back or BoostWithItems. A unit moving back with a nonzero
		/// target user gets BoostWithItems or BoostWithCrystals.
		/// </summary>
		private ActionTypes GetActionType(UserReadGuard user)
		{
			if (_currentUnit.IsNull)
			{
				return ActionTypes.None;
			}
			var unitInfo = _currentUnit.Get(user);
			// The arrival time of the forward state, else of the back state, else
			// default(DateTime), which makes isEnough false.
			var endTime = unitInfo.StateMovingForward != null
				? unitInfo.StateMovingForward.ArrivalTime
				: unitInfo.StateMovingBack != null ? unitInfo.StateMovingBack.ArrivalTime : default(DateTime);
			var canceling = unitInfo.StateMovingForward != null
				? unitInfo.StateMovingForward.Canceling
				: unitInfo.StateMovingBack != null && unitInfo.StateMovingBack.Canceling;
			// True when arrival is more than 3 seconds away: arriving in 10 seconds gives true,
			// arriving in 2 seconds gives false.
			var isEnough = endTime - AppModel.ServerTime.UtcNow > _safeEndTime;
			if (canceling)
			{
				return ActionTypes.None;
			}
			if (unitInfo.OwnerUserId != AppModel.UserId)
			{
				if ((isEnough) && ShieldHelper.CanUseFullShield(user, unitInfo))
				{
					return ActionTypes.Shield;
				}
				return ActionTypes.None;
			}
			if ((unitInfo.StateMovingForward != null) && (unitInfo.OwnerUserId == AppModel.UserId) &&
				isEnough != false)
			{
				var cancelable = user.Units.IsCancelable(unitInfo.UnitId);
				var unitSettings = AppModel.Settings.Features.Unit;
				var unitTrades = unitInfo.TradingPayload != null;
				// Elapsed travel time is the original travel time minus the time remaining. For a
				// 10-minute trip arriving in 8 minutes, 2 minutes have elapsed, and with a
				// 5-minute CancelationPeriod this is true.
				var unitPeriod = ((unitInfo.StateMovingForward.OriginalTravelTime -
					(unitInfo.StateMovingForward.ArrivalTime - AppModel.ServerTime.UtcNow))) <
					unitSettings.CancelationPeriod;
				// When the setting is on, trading units never get Cancel here and fall through to
				// Back if they are cancelable.
				var isTradeUnit = unitTrades && unitSettings.TradingCancelationForItemOnly;
				if (cancelable)
				{
					if (unitPeriod && !isTradeUnit)
					{
						return ActionTypes.Cancel;
					}
				}
				// A cancelable unit that is outside the cancellation period, or is a restricted
				// trade unit, gets Back.
				if (cancelable)
				{
					return ActionTypes.Back;
				}
				// A non-cancelable unit gets BoostWithItems only if it is not trading and unit
				// cancellation is disabled in settings; otherwise the result is None.
				if (!unitTrades && !AppModel.Settings.Features.CancelUnitEnabled)
				{
					return ActionTypes.BoostWithItems;
				}
			}
			else if ((unitInfo.StateMovingBack != null) && (unitInfo.StateMovingBack.Canceling == false) &&
				(unitInfo.TargetUserId != 0))
			{
				const int sendingTroopsBoostTypeId = 5;
				var boosts =
					StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[sendingTroopsBoostTypeId]
						.Where(item => item.BoostData.TimeSeconds > 0);
				return boosts.Any(itemType => user.BlackMarket.GetItemsCount(itemType.Id) > 0)
					? ActionTypes.BoostWithItems
					: ActionTypes.BoostWithCrystals;
			}

			return ActionTypes.None;
		}

		/// <summary>
		/// Badge texts are empty unless a case below fills them, so switching state clears the
		/// badges of the previous state.
		/// </summary>
		private void SetBadges(UserReadGuard user, ICollection<Unit> processedUnits)
		{
			var unitInfoString = string.Empty;
			var intelligenceInfoString = string.Empty;
			var caravansString = string.Empty;
			var raidLocationString = string.Empty;
			int unitsFromSectorTypeId;
			switch (_state)
			{
				case States.FromSector:
					var allAttackingUnits = user.Units.GetMovingAttacks().ToList();
					var movingUnitCount = user.Technologies.GetMovingUnitCountLimit();
					// Attacks on raid locations are counted separately. With 5 moving attacks, 2
					// of them on raid locations, the main badge reads "3/limit" and the raid badge
					// reads "2/limit".
					var raidLocationsCount = allAttackingUnits.Count(x => x.TargetTypeId == MapObjectTypeId.RaidLocation);
					unitInfoString = string.Format("{0}/{1}", allAttackingUnits.Count - raidLocationsCount,
						movingUnitCount.AttackCount);
					intelligenceInfoString = string.Format("{0}/{1}", user.Units.GetMovingReconCount(),
						movingUnitCount.ReconCount);
					caravansString = string.Format("{0}/{1}", user.Units.GetMovingCaravansCount(),
						movingUnitCount.CaravansCount);
					raidLocationString = string.Format("{0}/{1}", raidLocationsCount,
						movingUnitCount.RaidLocationsCount);
					unitsFromSectorTypeId = (int) GetUnitsConsistType(allAttackingUnits);
					break;
				case States.Support:
					var movingReinforcementCount = user.Units.GetMovingReinforcementCount();
					var foreignCarvansCount = user.Units.GetForeignCaravansCount();
					// Support badges show bare counts, and only when they are positive.
					if (movingReinforcementCount > 0)
					{
						unitInfoString = movingReinforcementCount.ToString(CultureInfo.InvariantCulture);
					}
					if (foreignCarvansCount > 0)
					{
						caravansString = foreignCarvansCount.ToString(CultureInfo.InvariantCulture);
					}
					unitsFromSectorTypeId = 0;
					break;
				default:
					// For ToSector and Enemies, the badge counts every unit the filter returned,
					// including those without LeftTime.
					if ((processedUnits).Count > 0)
					{
						unitInfoString = (processedUnits).Count.ToString(CultureInfo.InvariantCulture);
					}
					unitsFromSectorTypeId = 0;
					break;
			}
			MainBadgeText.Set(unitInfoString);
			IntelligenceBadgeText.Set(intelligenceInfoString);
			CaravansBadgeText.Set(caravansString);
			UnitsFromSectorTypeId.Set(unitsFromSectorTypeId);
			RaidLocationBadgeText.Set(raidLocationString);
		}

		private UnitsFromSectorConsistType GetUnitsConsistType(IEnumerable<Unit> units)
		{
			// Returns ReinforcementAndAttack if any unit carries troops with an order other than
			// Reinforcement. Otherwise, including for an empty list, it returns OnlyReinforcement.
			return units.Any(u => u.TroopsPayload != null && u.TroopsPayload.Order != TroopsOrderId.Reinforcement)
				? UnitsFromSectorConsistType.ReinforcementAndAttack
				: UnitsFromSectorConsistType.OnlyReinforcement;
		}

		private void BoostMoving(bool withItems)
		{
			// With items, a forward-moving unit needs a sending-troops boost item. Without one, a
			// message box offers to open the black market on the Boosts category.
			if (withItems)
			{
				bool isSendingUnit;
				bool hasSendingTroopsBoost;
				// The values are copied out so the read guard is disposed before any dialog opens.
				using (var user = AppModel.ReadUser())
				{
					var unit = _currentUnit.Get(user);
					isSendingUnit = unit.StateMovingForward != null;
					hasSendingTroopsBoost = user.BlackMarket.HasSendingTroopsBoostItem();
				}
				if (isSendingUnit && !hasSendingTroopsBoost)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-unitMovingProgressControl-boostSendingTroopsDoesNotExist"),
						DialogResult.Ok, true, result =>
						{
							if (result != DialogResult.Ok)
							{
								return;
							}
							AppViewModel.Forms.Open(FormType.BlackMarketForm,
								new BlackMarketBaseContext.State(Categories.Boosts));
						},
						firstButtonText: Localizer.Instance.Localize("forms-boost-buyBoosts"),
						buttonColor: ButtonColor.Red);
					return;
				}
			}
			if (withItems)
			{
				// In every other item case, the boost form opens for the current unit.
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_currentUnit));
				return;
			}
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var cost = user.Shop.GetInstantUnitReturnPrice(_currentUnit.Get(user));
				// If resources are missing, the helper opens its own popup and returns true, and
				// nothing more happens here.
				var missingPopup = MiniBankHelper.TryOpenMissingResourcesPopup(cost, null, 0,
					MissingResourcesMode.VariaResourcesInfo);
				if (missingPopup)
				{
					return;
				}
				// Asks for confirmation showing the gold price; only Yes runs the instant-return
				// command.
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-actionPanel-tracking-boostAlert",
					(int) cost.GoldMoney), DialogResult.Yes | DialogResult.No, false, result =>
					{
						if (result != DialogResult.Yes)
						{
							return;
						}
						new UnitReturnInstantlyCmd(_currentUnit).Execute();
					}, buttonColor: ButtonColor.Red);
			}
		}

		#endregion

		#region ActionPanelBasicView

		public void OnCommandCenterOpenClick()
		{
			// Does nothing unless both a tracked unit and a command center exist; otherwise it
			// opens the command center on the moving-units tab.
			if ((_currentUnit.IsNull) || (_commandCenterRef.IsNull))
			{
				return;
			}
			AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State
			{
				TabToOpen = CommandCenterContext.Tab.MovingUnits
			});
		}

		public void OnBoostButtonClick()
		{
			// Only the two boost actions react; any other Action leaves the click without effect.
			switch (Action)
			{
				case ActionTypes.BoostWithCrystals:
					BoostMoving(false);
					break;
				case ActionTypes.BoostWithItems:
					BoostMoving(true);
					break;
			}
		}

		public void OnCancelButtonClick()
		{
			string header;
			using (var user = AppModel.ReadUser())
			{
				var unitInfo = _currentUnit.Get(user);
				header = unitInfo.TradingPayload != null
					? "controls-actionPanel-tracking-cancelTradingUnit"
					: "controls-actionPanel-tracking-cancelAlert";
			}
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(header), DialogResult.Yes | DialogResult.No,
				false, result =>
				{
					// Checked again inside the callback, because the app or the unit may be gone
					// by the time the user answers.
					if (result != DialogResult.Yes ||
						!AppModel.IsActive || _currentUnit.IsNull)
					{
						return;
					}
					Action = ActionTypes.None;
					CancelUnit();
				}, buttonColor: ButtonColor.Red);
		}

		public void OnBackButtonClick()
		{
			DateTime? cancelTime = null;
			Unit data;
			string header;
			IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, Action>> items;
			using (var user = AppModel.ReadUser())
			{
				data = _currentUnit.Get(user);
				// Units pending arrival or pending departure back offer no popup.
				if (data.StatePendingArrival != null || data.StatePendingDepartureBack != null)
				{
					return;
				}
				if (data.LeftTime.HasValue)
				{
					// Stays null without LeftTime, and then Deadline is null as well; otherwise
					// the deadline is 3 seconds before arrival.
					cancelTime = AppModel.ServerTime.UtcNow + data.LeftTime.Value;
				}
				header = data.TradingPayload != null
					? "controls-actionPanel-tracking-cancelTradingUnit"
					: "controls-actionPanel-tracking-cancelAlert";
				items = BlackMarketItemsProvider.GetCancelUnitItems(user,
						BlackMarketItemsProvider.State.AllItems)
					.Select(p => new KeyValuePair<BlackMarketItemBaseContext.Parameters, Action>(p,
						() =>
						{
							CancelUnit(true);
						}));
			}
			AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, new BuyAndUseItemContext.CastomState
			{
				Deadline = cancelTime - _safeEndTime,
				Items = items,
				Header = Localizer.Instance.Localize(header),
				Description = Localizer.Instance.Localize("popups-useItemConfirmationPopup-cancelUnitItemDescription")
			});
		}

		public void OnShieldButtonClick()
		{
			// Opens the buy-and-use popup for the full user protection effect.
			AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup,
				BuyAndUseItemParamsBuilder.Build(EffectTypeId.UserFullProtection));
		}

		private void CancelUnit(bool useCancelUnitItem=false)
		{
			if (_currentUnit.IsNull)
			{
				return;
			}
			Action = ActionTypes.None;
			// When an item is used, the value named maxCancelPercent is passed to the command;
			// otherwise null is passed.
			const int maxCancelPercent = 10000;
			new UnitCancelCmd(_currentUnit,
				useCancelUnitItem ? maxCancelPercent : default(int?)).Execute();
		}
		#endregion

		/// <summary>
		/// Stored in State as ints taken from member positions, so reordering the members changes
		/// the bound values.
		/// </summary>
		public enum States
		{
			FromSector,
			ToSector,
			Enemies,
			Support
		}

		/// <summary>
		/// Stored in UnitOrder by position, so the member order matters to whatever reads that
		/// property.
		/// </summary>
		private enum UnitOrders
		{
			Attack,
			Occupation,
			Intelligence,
			Reinforcement,
			TradingSupport,
			TroopsReturn
		}

		public enum UnitsFromSectorConsistType
		{
			OnlyReinforcement,
			ReinforcementAndAttack
		}

		/// <summary>
		/// Stored in ActionType by position; None, at 0, means no action button applies.
		/// </summary>
		private enum ActionTypes
		{
			None,
			Cancel,
			BoostWithItems,
			BoostWithCrystals,
			Back,
			Shield
		}
	}
}
