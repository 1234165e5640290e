/*
 * Drives the small status clicker shown over barracks, the military hospital and the consulate in
 * the sector view. CheckType picks the clicker kind from the building type, SubscribeBuilding
 * enables the model events that kind depends on, and UpdateClickers or the normalized-time refresh
 * recompute the bindable properties. Barracks track one nearest troop order in _nearestOrder.
 * UpdateUnitsClicker sets it, and UpdateUnitsTrainProgress, NeedSubscribeNormalized and
 * OnBarraksClick read it back. Hospital progress is recomputed from the healing finish time on
 * each normalized tick. The consulate clicker shows the highest-priority open alliance help
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector.Buildings
{
	/// <summary>
	///     Контекст кликеров обучения/вылечки войск по зданиям в секторе компьютера.
	/// </summary>
	internal class MilitarySectorBuildingSpecialClickerContext : ExtendedSectorBuildingSpecialClickerContext
	{
		#region Consulate
		/// <summary>
		/// Priority order for the consulate clicker: the first type here with at least one open
		/// request is the one shown.
		/// </summary>
		private static readonly AllianceHelpRequestTypeId[] RequestTypesOrder =
		{
			AllianceHelpRequestTypeId.Buildings,
			AllianceHelpRequestTypeId.AttackTower,
			AllianceHelpRequestTypeId.AttackAllianceCity
		};

		/// <summary>
		/// Request types that are hidden once the player has opened one of them from this clicker.
		/// </summary>
		private static readonly AllianceHelpRequestTypeId[] AttackRequestTypes =
		{
			AllianceHelpRequestTypeId.AttackTower,
			AllianceHelpRequestTypeId.AttackAllianceCity
		};

		/// <summary>
		/// Set by OnHelpRequestClick for attack request types; while it is true,
		/// ValidateAttackHelpRequestVisibility hides attack requests. Nothing in this class clears
		/// it.
		/// </summary>
		private bool _isAttackRequestClickerUser;
		#endregion

		#region Units

		/// <summary>
		/// Train or heal progress as a fraction from 0 to 1; the hospital path also writes -1 when
		/// nothing is healing.
		/// </summary>
		public readonly FloatProperty ClickerLoadProgress = new FloatProperty();
		/// <summary>
		/// Remaining time text; it is empty when no timer is shown, and SetClickerValues treats
		/// empty text as not loading.
		/// </summary>
		public readonly StringProperty ClickerTimer = new StringProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();
		/// <summary>
		/// True when a troop order is ready to claim or when healing time has run out;
		/// OnBarraksClick branches on it.
		/// </summary>
		public readonly BoolProperty Done = new BoolProperty();
		/// <summary>
		/// Type id of the nearest troop order; it is only written when such an order exists, so
		/// otherwise it keeps the last value.
		/// </summary>
		public readonly IntProperty UnitType = new IntProperty();

		public readonly MilitaryBuildingFreeBoostClickerContext FreeBoostClicker = new MilitaryBuildingFreeBoostClickerContext();

		/// <summary>
		/// Order chosen by UpdateUnitsClicker, held as a user reference and resolved with Get
		/// against each read guard; IsNull means no order is being tracked.
		/// </summary>
		private UserRef<TroopsOrder> _nearestOrder = default(UserRef<TroopsOrder>);

		#endregion

		#region Hospital

		/// <summary>
		/// Required user level of the Hospital type at level 1. It stays null if that type is
		/// missing from static data, and a null value keeps the hospital clicker hidden.
		/// </summary>
		private int? _healingRequiredLevel;

		#endregion

		protected override void Initialize(UserReadGuard user)
		{
			base.Initialize(user);

			var so = StaticData.GetObjectType((int)SceneObjectTypeId.Hospital);
			if (so == null)
				return;

			// GetLevelInfo(1) gives the first building level; its RequiredUserLevel is the gate
			// that GetHospitalClickerVisibility applies.
			var shouldLevelInfo = so.SaleableInfo.GetLevelInfo(1);
			_healingRequiredLevel = shouldLevelInfo.RequiredUserLevel;
		}

		protected override void SubscribeBuilding(UserReadGuard user, SceneObject so)
		{
			base.SubscribeBuilding(user, so);

			// Barracks follow troop order changes, so the nearest order and its state can be
			// recomputed.
			if (CurrentType == SectorBuildingSpecialClickerContext.SpecialClickerType.Units)
			{
				Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
			}

			// The hospital clicker depends on losses and on the user level for the required-level
			// gate. It also depends on the Hospital building being finished, so the filter lets
			// only Hospital-type completions through.
			if (CurrentType == SectorBuildingSpecialClickerContext.SpecialClickerType.Hospital)
			{
				Subscriber.Enable(user.Troops.OnLossesChanged);
				Subscriber.Enable(user.Experience.OnLevelChanged);

				Subscriber.Enable(user.Sector.OnBuildingFinished, o => o.TypeId == (int)SceneObjectTypeId.Hospital);
			}

			// The free boost clicker is rebound to this building on every subscription, whatever
			// the clicker type.
			FreeBoostClicker.Set(new UserRef<SceneObject>(user, so));
		}

		protected override void OpenBuildingInfo()
		{
			// Computed inside the read guard and acted on after the guard is disposed, so the
			// dialog is opened without holding the user.
			var buildingIsNotUnlocked = false;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var buildingId = Building.Value.BuildingId;
				var so = user.Sector.GetBuilding(buildingId);

				buildingIsNotUnlocked = so.Buyable.Status == BuyableStatus.LowUserLevel;
			}

			// For the Hospital type in LowUserLevel status, a message box replaces the building
			// info; any other type or status opens the normal info.
			if (TypeId == (int)SceneObjectTypeId.Hospital && buildingIsNotUnlocked)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-hospital-lowUserLevelAlert"), DialogResult.Ok, true);
				return;
			}

			base.OpenBuildingInfo();
		}

		protected override void UpdateDetails(UserReadGuard user, SceneObject so)
		{
			base.UpdateDetails(user, so);
			// Normalized-time ticks are needed only while something counts down: always for the
			// hospital, and for barracks only while _nearestOrder is set. This reads the order
			// stored by the latest UpdateUnitsClicker.
			if (NeedSubscribeNormalized())
				Subscriber.EnableOnNormalized(user);
		}

		protected override void UpdateClickers(UserReadGuard user, SceneObject so)
		{
			// Only the barracks and consulate clickers are computed here, before the base update
			// runs.
			switch (CurrentType)
			{
				case SpecialClickerType.Units:
					UpdateUnitsClicker(user, GetTroopsGroupId(so));
					break;

				case SpecialClickerType.Consulate:
					UpdateConsulateClicker(user);
					break;
			}

			base.UpdateClickers(user, so);
		}

		protected override void CheckType(SceneObject so)
		{
			// The four barracks types share the Units clicker, MilitaryHospital uses the Hospital
			// clicker and Consulate has its own; any other type is left to the base.
			switch (so.TypeId)
			{
				case (int)SceneObjectTypeId.Barracks:
				case (int)SceneObjectTypeId.BarracksArmoured:
				case (int)SceneObjectTypeId.BarracksArtillery:
				case (int)SceneObjectTypeId.BarracksAero:
					CurrentType = SpecialClickerType.Units;
					break;

				case (int)SceneObjectTypeId.MilitaryHospital:
					CurrentType = SpecialClickerType.Hospital;
					break;

				case (int)SceneObjectTypeId.Consulate:
					CurrentType = SpecialClickerType.Consulate;
					break;

				default:
					base.CheckType(so);
					break;
			}
		}

		#region Refresh

		private bool NeedSubscribeNormalized()
		{
			if (CurrentType == SpecialClickerType.Hospital)
				return true;

			// A barracks without a tracked order has nothing to count down, so it returns false.
			if (CurrentType == SpecialClickerType.Units)
			{
				if (!_nearestOrder.IsNull)
					return true;
			}

			return false;
		}

		protected override void OnDisabled()
		{
			// Drops the normalized-time subscription so a disabled clicker stops ticking.
			Subscriber.DisableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			base.RefreshOnNormalized(user);

			// Skips the progress update when the building can no longer be resolved for this user.
			var so = _building.Get(user);
			if (so == null)
				return;

			UpdateProgress(user);
		}

		private void UpdateProgress(UserReadGuard user)
		{
			// Clicker types other than Units and Hospital have no progress bar, so a tick does
			// nothing for them.
			switch (CurrentType)
			{
				case SpecialClickerType.Units:
					UpdateUnitsTrainProgress(user);
					break;

				case SpecialClickerType.Hospital:
					UpdateHospitalProgress(user);
					break;

				default:
					return;
			}
		}

		#endregion

		#region Troops

		/// <summary>
		/// Maps a barracks type to the troop groups it trains; Barracks covers the two infantry
		/// groups. Any other type throws InvalidOperationException.
		/// </summary>
		private static TroopsGroupId[] GetTroopsGroupId(SceneObject so)
		{
			switch (so.TypeId)
			{
				case (int)SceneObjectTypeId.Barracks:
					return new[]
					{
						TroopsGroupId.Infantry,
						TroopsGroupId.Infantry2
					};

				case (int)SceneObjectTypeId.BarracksArmoured:
					return new[]
					{
						TroopsGroupId.Armoured
					};

				case (int)SceneObjectTypeId.BarracksArtillery:
					return new[]
					{
						TroopsGroupId.Artillery
					};

				case (int)SceneObjectTypeId.BarracksAero:
					return new[]
					{
						TroopsGroupId.Aerospace
					};

				default:
					throw new InvalidOperationException("Invalid so.TypeId");
			}
		}

		/// <summary>
		/// Picks the order to show for a barracks. The first enabled group with a completed order
		/// wins outright; otherwise it takes the order with the least total time left among the
		/// first orders of the enabled groups. Example: with Infantry and Infantry2 both enabled,
		/// Infantry with nothing complete and Infantry2 holding a complete order, Done becomes true
		/// and that Infantry2 order is the nearest.
		/// </summary>
		private void UpdateUnitsClicker(UserReadGuard user, TroopsGroupId[] groupIds)
		{
			TroopsOrder nearestOrder = null;
			var anyOrderEnabled = false;
			var orderIsComplete = false;
			// Indexed like groupIds; the slots of disabled groups stay null.
			var firstOrders = new TroopsOrder[groupIds.Length];
			for (int i = 0; i < groupIds.Length; ++i)
			{
				var groupId = groupIds[i];
				if (!user.Troops.Factory.IsOrderEnabled(user, groupId))
					continue;

				anyOrderEnabled = true;
				nearestOrder = user.Troops.Factory.GetCompleteOrder(groupId);
				orderIsComplete = nearestOrder != null;
				// A completed order ends the search, and later groups are left unchecked.
				if (orderIsComplete)
					break;

				firstOrders[i] = user.Troops.Factory.GetFirstOrder(groupId);
			}

			if (!orderIsComplete)
			{
				// Only reached when no enabled group has a completed order.
				nearestOrder = user.Troops.Factory.GetOrderWithMinimalTotalTimeLeft(firstOrders);
			}

			// Stored even when null, which clears the tracked order, so NeedSubscribeNormalized
			// then reports no countdown.
			_nearestOrder.Set(user, nearestOrder);

			Done.Set(orderIsComplete);
			// Loading means an order is in progress but not ready; a ready order shows Done
			// instead.
			IsLoading.Set(!orderIsComplete && nearestOrder != null);
			// The clicker is visible whenever at least one group can take orders, even with no
			// order queued.
			ClickerVisibility.Set(anyOrderEnabled);

			if (nearestOrder != null)
				UnitType.Set(nearestOrder.TypeId);

			// Fills in the bar and timer at once instead of waiting for the next tick.
			if (IsLoading.Value)
				UpdateUnitsTrainProgress(user);
		}
		#endregion

		#region Consulate

		private void UpdateConsulateClicker(UserReadGuard user)
		{
			// With alliance help off, the clicker is hidden and no request type is computed.
			if (!user.Alliance.Help.IsEnabled)
			{
				ClickerVisibility.Set(false);
				return;
			}

			var requestType = GetRequestTypeForConsulateClicker(user);

			if (requestType.HasValue)
				ConsulateClickerId.Set((int)requestType.Value);

			ClickerVisibility.Set(requestType.HasValue);
			// The consulate path always hides the counter indicator.
			CounterIndicatorVisibility.Set(false);
		}

		/// <summary>
		/// Example: no Buildings requests and two AttackTower requests give AttackTower. If the
		/// player has already opened an attack request here, the result is null and the clicker
		/// hides; the method does not fall back to a later type.
		/// </summary>
		private AllianceHelpRequestTypeId? GetRequestTypeForConsulateClicker(UserReadGuard user)
		{
			AllianceHelpRequestTypeId? nearTypeId = null;
			foreach (var type in RequestTypesOrder.Where(type => user.Alliance.Help.GetAllianceRequestsCount(type) > 0))
			{
				nearTypeId = type;
				break;
			}

			if (nearTypeId.HasValue && AttackRequestTypes.Contains(nearTypeId.Value))
			{
				return ValidateAttackHelpRequestVisibility(user) ? nearTypeId : null;
			}

			return nearTypeId;
		}
		#endregion


		#region Clicker Updaters

		/// <summary>
		/// Recomputes Done, IsLoading, the bar and the timer for the tracked order on each tick.
		/// </summary>
		private void UpdateUnitsTrainProgress(UserReadGuard user)
		{
			if (_nearestOrder.IsNull)
			{
				IsLoading.Set(false);
				return;
			}

			var nearestOrder = _nearestOrder.Get(user);
			var so = StaticData.GetObjectType(nearestOrder.TypeId);
			// Done checks the whole group of the tracked order's type, so any completed order in
			// that group counts.
			Done.Set(user.Troops.Factory.GetCompleteOrder(so.TroopsInfo.GroupId) != null);
			if (Done.Value)
			{
				IsLoading.Set(false);
				return;
			}

			var timepTimeLeft = user.Troops.Factory.GetOrderTotalTimeLeft(nearestOrder, false);
			var totalOrderProgressPercentage = user.Troops.Factory.GetOrderTotalProgress(nearestOrder);
			// A null progress means the order is not training, and the else branch then clears the
			// bar and timer.
			IsLoading.Set(totalOrderProgressPercentage != null);
			if (IsLoading)
			{
				// Progress arrives as a percentage; 40 becomes 0.4 for the bar.
				ClickerLoadProgress.Set(totalOrderProgressPercentage.Value / 100f);
				// The timer text is left empty once one second or less remains, or when no time is
				// known.
				ClickerTimer.Set(timepTimeLeft != null && timepTimeLeft.Value.TotalSeconds > 1 ? FormatHelper.GetDateTimeString(timepTimeLeft.Value, DateFormatModes.Short) : string.Empty);
			}
			else
			{
				ClickerLoadProgress.Set(0);
				ClickerTimer.Set(string.Empty);
			}
		}

		protected override int UpdateHospitalClicker(UserReadGuard user)
		{
			// Progress is refreshed before the base computes the clicker value.
			UpdateHospitalProgress(user);

			return base.UpdateHospitalClicker(user);
		}

		private void UpdateHospitalProgress(UserReadGuard user)
		{
			// Holds the healing finish time despite its name; null means no troops are healing.
			var healingStart = TroopsHelper.GetHealingTimeFinish(user);
			if (healingStart.HasValue)
			{
				// Remaining time is measured against the normalized clock; for example, a finish
				// 30 seconds after the normalized time gives 30 seconds left and a running timer.
				var currentTimeLeft = healingStart.Value - user.Normalization.Time;
				// At exactly zero milliseconds neither branch runs, so the clicker keeps its
				// previous values.
				if (currentTimeLeft.TotalMilliseconds > 0)
				{
					var progress = TroopsHelper.GetHealingProgress(user) / 100f;
					var endTime = FormatHelper.GetDateTimeString(currentTimeLeft, DateFormatModes.Short);
					SetClickerValues(progress, endTime);
					Done.Set(false);
				}
				else if (currentTimeLeft.TotalMilliseconds < 0)
				{
					// Time has run out, so the bar empties and Done is set.
					SetClickerValues(0, string.Empty);
					Done.Set(true);
				}
			}
			else
			{
				// Nothing is healing, so ticks are no longer needed; progress -1 with an empty
				// timer leaves IsLoading false.
				Subscriber.DisableOnNormalized();
				SetClickerValues(-1, string.Empty);
				Done.Set(false);
			}
		}

		protected override bool GetHospitalClickerVisibility(UserReadGuard user)
		{
			var so = user.Sector.GetBuildingByType((int)SceneObjectTypeId.Hospital);
			// Visible only if the required level is known, the user has reached it and a built
			// Hospital exists, on top of whatever the base requires. For example, required level 5
			// with user level 4 hides the clicker.
			var allowByLevel = _healingRequiredLevel.HasValue &&
			                   user.Experience.Level >= _healingRequiredLevel.Value &&
			                   so != null && so.IsBuilt;
			return base.GetHospitalClickerVisibility(user) && allowByLevel;
		}
		#endregion

		#region Helpers

		private void SetClickerValues(float progress, string time)
		{
			ClickerTimer.Set(time);
			ClickerLoadProgress.Set(progress);
			// IsLoading follows the timer text, so any caller passing an empty string turns
			// loading off.
			IsLoading.Set(!string.IsNullOrEmpty(time));
		}

		/// <summary>
		/// Unit shop tab opened for a barracks type; other types throw, as in GetTroopsGroupId.
		/// </summary>
		private static UnitShopBaseContext.Tab GetTab(int soId)
		{
			switch (soId)
			{
				case (int)SceneObjectTypeId.Barracks:
					return UnitShopBaseContext.Tab.Infantry;

				case (int)SceneObjectTypeId.BarracksArmoured:
					return UnitShopBaseContext.Tab.Armoured;

				case (int)SceneObjectTypeId.BarracksArtillery:
					return UnitShopBaseContext.Tab.Artillery;

				case (int)SceneObjectTypeId.BarracksAero:
					return UnitShopBaseContext.Tab.Aerospace;

				default:
					throw new InvalidOperationException("Invalid so.TypeId");
			}
		}
		#endregion

		public void OnBarraksClick()
		{
			// While an order is not ready, the click opens the unit shop: the queue tab if
			// something is training, otherwise the tab for this barracks type.
			if (!Done.Value)
			{
				if (IsLoading.Value)
				{
					AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(UnitShopBaseContext.Tab.Queue));
				}
				else
				{
					var so = Building.Value.TypeId;
					AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(GetTab(so)));
				}
				return;
			}

			// When Done is set but no order is tracked, the click does nothing.
			if (_nearestOrder.IsNull)
				return;

			var isComplete = false;
			// Completion is checked again under a fresh read guard, and the guard is released
			// before the claim command runs.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				var order = _nearestOrder.Get(user);
				var so = StaticData.GetObjectType(order.TypeId);
				isComplete = user.Troops.Factory.IsOrderCompleted(so.TroopsInfo.GroupId);
			}
			
			if (isComplete)
			{
				var cmd = new ClaimTroopsPackCmd(_nearestOrder);
				// Marks this context dirty once the claim finishes, so the clicker is recomputed.
				cmd.IfFinished(MarkAsDirty)
					.Execute();
			}
		}

		public void OnHelpRequestClick()
		{
			if (ConsulateClickerId == null)
				return;

			var type = (AllianceHelpRequestTypeId)ConsulateClickerId.Value;

			// Opening an attack request sets the flag that hides attack requests on later
			// consulate updates.
			if (AttackRequestTypes.Contains(type))
			{
				_isAttackRequestClickerUser = true;
			}

			// The embassy form opens on the clicked request type.
			AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(type));
		}

		private bool ValidateAttackHelpRequestVisibility(UserReadGuard user)
		{
			// Depends only on _isAttackRequestClickerUser; the user argument is not read.
			return !_isAttackRequestClickerUser;
		}
	}

}
