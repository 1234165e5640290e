/*
 * Shows one moving unit in the command center list: its target avatar, a localized direction text
 * and, for trading units, the carried resources. Set copies the unit's ids, swaps the per-state
 * handler on the OnLoadLocations event and fills the display through either the trading branch or
 * the troops branch, chosen by the unit's order index. When a target location note is not cached,
 * the troops branch raises OnLoadLocations instead of filling the text. OpenTroopsInfo later uses
 * the stored ids to open the troops info form filtered to this unit.
 */
using System;
using System.Runtime.CompilerServices;

using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.MovingUnits
{
	public class MovingUnitItemContext : Assets.Core.ViewModel.Common.Contextes.SimpleContext, Assets.Core.ViewModel.Common.Contextes.ISettableContext2<MovingUnitItemContext.State>
	{
		/// <summary>
		/// Only Unit and Action are read by Set; Unit must be non-null because Set dereferences it
		/// at once.
		/// </summary>
		public class State
		{
			public bool IsFirst;

			public int GroupType;

			public int Count;

			public Unit Unit;

			public Action Action;
		}

		public readonly Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext TargetAvatarContext = new Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext();

		public readonly Assets.Mobile.ViewModel.Base.Controls.UserNoteContext CurrUser = new Assets.Mobile.ViewModel.Base.Controls.UserNoteContext();

		public readonly UnitMoveProgressContext MoveProgress = new UnitMoveProgressContext();

		public readonly Assets.Mobile.ViewModel.Base.Controls.ResourcesContext TradingResources = new Assets.Mobile.ViewModel.Base.Controls.ResourcesContext();

		public readonly Assets.Core.ViewModel.Common.Contextes.Core.IntProperty UnitOrderIdIndex = new Assets.Core.ViewModel.Common.Contextes.Core.IntProperty();

		public readonly Assets.Core.ViewModel.Common.Contextes.Core.IntProperty DirectionTypeId = new Assets.Core.ViewModel.Common.Contextes.Core.IntProperty();

		public readonly Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty IsCurrentUserATartget = new Assets.Core.ViewModel.Common.Contextes.Core.BoolProperty();

		public readonly Assets.Core.ViewModel.Common.Contextes.Core.StringProperty DirectionInfoText = new Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();

		protected UnitOrderId _unitOrderId;

		protected TroopsOrderId _orderId;

		protected long TargetId;

		private long _ownerId;

		private long _unitId;

		private MapObjectTypeId _targetTypeId;

		private Unit _unit;

		private Action _onLoadLocations;

		private Action _stateAction;

		/// <summary>
		/// The accessors are synchronized, so adding and removing handlers lock on this instance.
		/// </summary>
		public event Action OnLoadLocations
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this._onLoadLocations += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this._onLoadLocations -= value;
			}
		}

		public virtual void Set(UserReadGuard user, MovingUnitItemContext.State state)
		{
			this._unit = state.Unit;
			this._ownerId = state.Unit.OwnerUserId;
			this.TargetId = state.Unit.TargetUserId;
			this._targetTypeId = state.Unit.TargetTypeId;
			this._unitId = state.Unit.UnitId;

			this._unitOrderId = Assets.Mobile.ViewModel.Base.Helpers.UnitHelper.GetUnitOrderIdIndex(state.Unit);
			// Removing the handler from the previous Set before adding the new one keeps a reused
			// item from calling old handlers or collecting duplicates.
			this.OnLoadLocations -= this._stateAction;
			this._stateAction = state.Action;
			this.OnLoadLocations += state.Action;
			// A true result means a trading unit's counterpart note is not loaded, so the
			// progress, owner and direction properties keep their previous values.
			if (this.TrySetOrderInfo(user, state)) return;

			var unitDirectionType = Assets.Mobile.ViewModel.Base.Helpers.UnitHelper.GetUnitDirectionType(state.Unit);
			this.DirectionTypeId.Set(unitDirectionType ? 0 : 1);
			this.UnitOrderIdIndex.Set((int) this._unitOrderId);
			this.CurrUser.Set(state.Unit.OwnerUserId);
			this.MoveProgress.Set(user, state.Unit);
			this.IsCurrentUserATartget.Set(Assets.Mobile.ViewModel.Base.Helpers.UnitHelper.CheckIfCurrentUserIsATarrget(state.Unit));
		}

		private bool TrySetOrderInfo(UserReadGuard user, MovingUnitItemContext.State state)
		{
			switch (this._unitOrderId)
			{
				case UnitOrderId.Traiding:
				{
					// When the current user owns the unit it is treated as returning and the
					// avatar shows the target user; otherwise it shows the owner.
					var isReturning = state.Unit.OwnerUserId == Assets.Core.Model.AppModel.UserId;
					var userId = isReturning ? state.Unit.TargetUserId : state.Unit.OwnerUserId;
					var currentUsr = Assets.Core.Model.AppModel.UserNotes[userId];
					if (currentUsr == null)
						return true;
					this.TargetAvatarContext.Set(currentUsr);
					this.DirectionInfoText.SetFormat(TroopsLocalizationHelper.GetTradingUnitInfoText(state.Unit, isReturning), new object[] {
						currentUsr.SectorName
					});
					this.TradingResources.Set(state.Unit.TradingPayload.Resources, string.Empty, null, 0);
					break;
				}
				// Every other order reads its troops order and fills troop info; this branch
				// returns false even if that info is missing, so Set continues.
				default:
					this._orderId = state.Unit.TroopsPayload.Order;
					this.SetTroopsUnitInfo(user, state.Unit, this._unitOrderId);
					break;
			}
			return false;
		}
		
		public MovingUnitItemContext AddOLoadLocationsHandler(Action handler)
		{
			this.OnLoadLocations += handler;
			return this;
		}
		
		private LocationNote GetMineLocationInfo(long targetId)
		{
			// Only negative target ids reach this from SetTroopsUnitInfo, so the absolute value is
			// used as the note key.
			var mobileNote = Assets.Core.Model.AppModel.LocationNotes[System.Math.Abs(targetId)];
			if (mobileNote != null) return mobileNote;
			// A missing note raises OnLoadLocations so subscribers can react; the caller then
			// leaves the direction text unchanged.
			if (this._onLoadLocations != null) this._onLoadLocations();
			return null;
		}
		
		private void SetTroopsUnitInfo(UserReadGuard user, Unit unit, UnitOrderId unitOrderId)
		{
			if (unit == null || unit.TroopsPayload == null) return;

			var orderTitle = string.Empty;
			var infoText = string.Empty;
			switch (unit.TargetTypeId)
			{
				case MapObjectTypeId.UserOrLocation:
					// A non-negative target id names a user; a negative one skips this block and
					// takes the location path below.
					if (unit.TargetUserId >= 0L)
					{
						var isReturning = unit.OwnerUserId == Assets.Core.Model.AppModel.UserId;
						// A target id of 0 is treated the same as the current user when picking
						// the title.
						var isTargetSelectedUser = unit.TargetUserId == Assets.Core.Model.AppModel.UserId || unit.TargetUserId == 0L;
						var userId = isReturning ? unit.TargetUserId : unit.OwnerUserId;
						var currentUsr = Assets.Core.Model.AppModel.UserNotes[userId];
						if (currentUsr == null) return;
						this.TargetAvatarContext.Set(currentUsr);
						infoText = currentUsr.SectorName;
						orderTitle = TroopsLocalizationHelper.GetUserOrderIdTitle(unitOrderId, isReturning, isTargetSelectedUser);
						break;
					}
					var mobileNote = this.GetMineLocationInfo(unit.TargetUserId);
					if (mobileNote == null) return;
					this.TargetAvatarContext.Set(mobileNote);
					// Dynamic mines are named by their static mine type, or an empty string if
					// that type is not found; other locations use the note's name.
					if (mobileNote.IsDynamicMine)
					{
						var mine = StaticData.Current.MineData.GetMineType(mobileNote.MineInfo.TypeId);
						infoText = mine != null ? mine.TypeName : string.Empty;
					}
					else
					    infoText = mobileNote.Name;
					
					// Title checks run tower, then city, then mine, so a note flagged as more than
					// one gets the first matching title.
					if (mobileNote.IsTower)
					{
						orderTitle = TroopsLocalizationHelper.GetEmmiterLocationOrderIdTitle(unitOrderId);
						break;
					}
					if (mobileNote.IsCity)
					{
						orderTitle = TroopsLocalizationHelper.GetAllianceCityOrderIdTitle(unitOrderId);
						break;
					}
					orderTitle = TroopsLocalizationHelper.GetMineLocationOrderIdTitle(unitOrderId, mobileNote.IsDynamicMine, unit.TroopsPayload.Order);
					break;
				case MapObjectTypeId.RaidLocation:
				{
					// Raid targets are looked up in the user's raids by the target id; a missing
					// raid leaves everything unchanged.
					var raidMobileData = user.Raids[unit.TargetUserId];
					if (raidMobileData == null) return;
					this.TargetAvatarContext.Set(raidMobileData);
					infoText = raidMobileData.Type.Name;
					orderTitle = TroopsLocalizationHelper.GetRaidLocationOrderIdTitle(unitOrderId);
					break;
				}
			}
			// Other target types reach here with an empty title and text, so the direction text is
			// set from empty strings.
			this.DirectionInfoText.SetFormat(orderTitle, new object[] {
				infoText
			});
		}
		
		public void OpenTroopsInfo()
		{
			// Trading units have no troops info to open.
			if (this._unitOrderId == UnitOrderId.Traiding)
			{
				return;
			}
			// Robbery by another user shows a warning instead; the text depends on whether the
			// unit is moving back.
			if (this._ownerId != Assets.Core.Model.AppModel.UserId && this._orderId == TroopsOrderId.Robbery)
			{
				Assets.Core.ViewModel.AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(this._unit.StateMovingBack != null ? "forms-commandCenter-movingUnitsTab-robberyFromUserSectorWarning" : "forms-commandCenter-movingUnitsTab-robberyToUserSectorWarning"), DialogResult.Ok, false, null, null, null, false, Assets.Core.ViewModel.Common.Navigation.ButtonColor.Red);
				return;
			}
			// The filter narrows the troops info form to this unit's owner, target, unit id and
			// target type among moving troops.
			Assets.Core.ViewModel.AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
			{
				
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = new long?(this._ownerId),
					TargetId = new long?(this.TargetId),
					UnitId = new long?(this._unitId),
					MapObjTypeId = this._targetTypeId
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.Moving,
					KindIdfilter = TroopsKindId.All
				},
				OrderId = this._orderId,
				TurnOnDropDownFilter = false
			});
		}
	}
}
