/*
 * Turns a Params object into the bindable properties of one row in a troops-in-sector list, and
 * opens another form when the row is activated. Set branches on the usage type: empty and warning
 * rows get only a text, general rows get a location-level header, and unit rows get a header built
 * from a unit or an occupied slot. Set also stores the filter, order, owner, target, unit id and
 * location note in fields. OnOpenCallback later reads those fields to choose between the
 * moving-units tab, the troops sending form and the troops info form, so Set must run before it.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector
{
    public class TroopInSectorItemContext : SimpleContext, ISettableContext2<TroopInSectorItemContext.Params>
	{
        public readonly BoolProperty IsClickable = new BoolProperty();
        public readonly BoolProperty IsFirstInList = new BoolProperty();
        public readonly BoolProperty IsLastInList = new BoolProperty();
        public readonly BoolProperty UnitIsMoving = new BoolProperty();
        public readonly BoolProperty UnitNotSeen = new BoolProperty();
        public readonly BoolProperty IsBunkerAvailable = new BoolProperty();

        public readonly IntProperty OrderId = new IntProperty();
        public readonly IntProperty FilterId = new IntProperty();
        public readonly IntProperty UsageTypeId = new IntProperty();

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Text = new StringProperty();

        public readonly TroopsInfoHeaderContext Info = new TroopsInfoHeaderContext();
        public readonly TroopsInfoParametersContext TroopsParameters = new TroopsInfoParametersContext();
        public readonly TroopsInfoParametersContext GeneralHeaderParameters = new TroopsInfoParametersContext();

        /// <summary>
        /// Replaced in every Set call by the order derived from the filter, and passed on to
        /// whichever form OnOpenCallback opens.
        /// </summary>
        protected Assets.Core.Model.Gameplay.Troops.TroopsOrderId _orderId = Assets.Core.Model.Gameplay.Troops.TroopsOrderId.All;

        protected TroopsFilterCategories Filter;
        protected int? SlotId;
        protected long OwnerId;
        protected long TargetId;
        /// <summary>
        /// Assigned only in SetUnitInfo when a unit object exists. OnOpenCallback treats null on a
        /// UnitInfo row as a unit that is not visible here.
        /// </summary>
        protected long? _unitId;
        protected bool _isUnclickable;
        private UsageType _itemUsageType;
        private bool _isDynamicMine;
        private LocationNote _locationNote;

        public TroopInSectorItemContext()
        {
        }

        /// <summary>
        /// Fields are stored before the switch because SetLocationInfo and SetUnitInfo read Filter,
        /// OwnerId and TargetId. Usage types not listed in the switch, such as Single or Group,
        /// skip it and get only the shared properties set afterwards.
        /// </summary>
        public virtual void Set(UserReadGuard user, Params data)
        {
            _isUnclickable = data.IsUnclickable;
            Filter = data.Filter;
            _orderId = UnitHelper.GetTroopsOrderIdByFilter(data.Filter);
            _itemUsageType = data.ItemUsageType;

            switch (data.ItemUsageType)
            {
                case UsageType.EmptyUnitInfo:
                case UsageType.WarningMessage:
                    // Empty and warning rows share one text, chosen by the filter and by whether
                    // the row is first in the list.
                    Text.Set(UnitHelper.GetUnitEmptyText(data.Filter, data.IsFirstInList));
                    break;
                case UsageType.GeneralInfo:
                    // For AllyUnitInEmitter, OwnerId is not assigned here and keeps whatever value it
                    // held before.
                    if (data.Filter != Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers.TroopsFilterCategories.AllyUnitInEmitter)
                    {
                        OwnerId = AppModel.UserId;
                    }
                    TargetId = data.TargetId;
                    Text.Set(UnitHelper.GetItemGeneralTitle(data.Filter));
                    // Must follow the OwnerId and TargetId assignments above, because
                    // SetLocationInfo copies those fields into the header filter.
                    SetLocationInfo(user, data);
                    break;
                case UsageType.UnitInfo:
                    SetUnitInfo(user, data);
                    break;
            }

            // The title depends only on the filter, so it is set for every usage type, including
            // ones the switch ignores.
            Title.Set(UnitHelper.GetHeaderText(data.Filter));

            IsFirstInList.Set(data.IsFirstInList);
            IsLastInList.Set(data.IsLastInList);

            OrderId.Set((int)_orderId);
            IsClickable.Set(!data.IsUnclickable);
            FilterId.Set((int)data.Filter);
            UsageTypeId.Set((int)data.ItemUsageType);
            // Read from the user's sector on every Set, independent of the row's usage type.
            IsBunkerAvailable.Set(user.Sector.HasActiveBunker());

            // A note is looked up only when the row's unit targets a location. Otherwise it is
            // null, which makes _isDynamicMine false and leaves the sending-form path in
            // OnOpenCallback open.
            _locationNote = data.CurrnentUnit != null && data.CurrnentUnit.TargetIsLocation ? Assets.Core.Model.AppModel.LocationNotes[data.CurrnentUnit.TargetLocationId] : null;
            _isDynamicMine = _locationNote != null && _locationNote.IsDynamicMine;

            // Without general parameters, GeneralHeaderParameters keeps whatever it was last
            // given.
            if (data.TroopsParameters == null)
            {
                return;
            }

            // Troop counts and unit lists may both be present; when they are, both are applied,
            // counts first.
            if (data.TroopsParameters.Troops != null)
            {
                SetGeneralTroopsParameters(user, data.TroopsParameters.Troops, data.Filter, data.TroopsParameters.Owner);
            }
            
            if (data.TroopsParameters.Units != null)
            {
                SetGeneralTroopsParameters(user, data.TroopsParameters.Units, data.Filter, data.TroopsParameters.Owner);
            }
        }

        /// <summary>
        /// Handles three cases. A present unit supplies the ids, target type and order. An occupied
        /// slot without a unit supplies ids from data and the slot, with a fixed target type and
        /// Reinforcement order. With neither, the method returns before Info is updated.
        /// </summary>
        private void SetUnitInfo(UserReadGuard user, Params data)
        {
            Unit currentUnit = data.CurrnentUnit;

            MapObjectTypeId targetTypeId;
            TroopsOrderId troopOrderId;
            long? unitId = null;

            var isUnitExist = currentUnit != null;
            var isUnitNotSeen = data.UnitsSlot != null && data.UnitsSlot.UserId.HasValue;

            // True whenever no unit object was passed, whether or not the slot is occupied.
            UnitIsMoving.Set(!isUnitExist);
            // Set only for an occupied slot whose user is someone other than the current user. An
            // empty slot, or one held by the current user, leaves it false.
            UnitNotSeen.Set(!isUnitExist && isUnitNotSeen && data.UnitsSlot.UserId.Value != AppModel.UserId);

            if (isUnitExist)
            {
                _unitId = currentUnit.UnitId;
                TargetId = currentUnit.TargetUserId;
                OwnerId = currentUnit.OwnerUserId;

                targetTypeId = currentUnit.TargetTypeId;
                unitId = currentUnit.UnitId;

                troopOrderId = currentUnit.TroopsPayload.Order;

                // For example, a unit whose OwnerUserId equals AppModel.UserId gets Own; a unit
                // owned by any other id gets Foreign.
                var ownerType = currentUnit.OwnerUserId == AppModel.UserId
                    ? TroopsOwnerType.Own
                    : TroopsOwnerType.Foreign;

                // TroopsParameters is filled only when the payload carries troops; otherwise it
                // keeps its earlier values.
                if (currentUnit.TroopsPayload.Troops != null)
                {
                    TroopsParameters.Set(user, currentUnit.TroopsPayload.Troops.CountByType, data.Filter, ownerType);
                }
            }
            else if (isUnitNotSeen)
            {
                // unitId stays null here, so the header filter covers the whole slot owner rather
                // than one unit.
                TargetId = data.TargetId;
                OwnerId = data.UnitsSlot.UserId.Value;

                targetTypeId = MapObjectTypeId.UserOrLocation;
                troopOrderId = TroopsOrderId.Reinforcement;
            }
            else
            {
                // With neither a unit nor a slot user, Info, OwnerId, TargetId and _unitId all
                // keep their previous values.
                return;
            }

            // For ally categories the header targets the owner instead of the target, so allied
            // troops are grouped by who sent them.
            var infoParameters = new TroopsInfoHeaderContext.Params
            {
                TroopsData = new TroopsFilterHelper.FilterSettings
                {
                    UnitId = unitId,
                    TargetId = !UnitHelper.IsAllyTroopsCategory(data.Filter) ? TargetId : OwnerId,
                    OwnerId = OwnerId,
                    MapObjTypeId = targetTypeId
                },
                OrderId = troopOrderId,
                LoadLocations = data.LoadLocations,
                FilterCategory = data.Filter
            };

            Info.Set(user, infoParameters);
        }

        /// <summary>
        /// Builds a header for a whole location rather than a unit: no unit id and order All, with
        /// the same ally swap of target for owner as SetUnitInfo.
        /// </summary>
        private void SetLocationInfo(UserReadGuard user, Params data)
        {
            var infoParameters = new TroopsInfoHeaderContext.Params
            {
                TroopsData = new TroopsFilterHelper.FilterSettings
                {
                    UnitId = null,
                    TargetId = !UnitHelper.IsAllyTroopsCategory(data.Filter) ? TargetId : OwnerId,
                    OwnerId = OwnerId,
                    MapObjTypeId = MapObjectTypeId.UserOrLocation
                },
                OrderId = TroopsOrderId.All,
                LoadLocations = data.LoadLocations,
                FilterCategory = data.Filter
            };

            Info.Set(user, infoParameters);
        }

        /// <summary>
        /// The two overloads forward unit lists and troop-count dictionaries to the matching Set
        /// overloads on GeneralHeaderParameters.
        /// </summary>
        private void SetGeneralTroopsParameters(UserReadGuard user, IEnumerable<Unit> units, TroopsFilterCategories filterCategories, TroopsOwnerType troopsOwnerType)
        {
            GeneralHeaderParameters.Set(user, units, filterCategories, troopsOwnerType);
        }

        private void SetGeneralTroopsParameters(UserReadGuard user, Dictionary<int, long> troops, TroopsFilterCategories filterCategories, TroopsOwnerType troopsOwnerType)
        {
            GeneralHeaderParameters.Set(user, troops, filterCategories, troopsOwnerType);
        }

		/// <summary>
		/// Checks run in a fixed order: unclickable rows do nothing, unit rows without a unit id
		/// open moving units, own troops in another sector open sending, and everything else opens
		/// troops info.
		/// </summary>
		public virtual void OnOpenCallback()
		{
			if (_isUnclickable)
			{
                return;
			}
            // A UnitInfo row without a unit id comes from the slot-only or no-unit branch of
            // SetUnitInfo, so the moving-units tab of the command center is opened instead.
            if (!_unitId.HasValue && _itemUsageType == UsageType.UnitInfo)
			{
				AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State { TabToOpen = CommandCenterContext.Tab.MovingUnits });
                return;
            }

			// Rows whose unit targets a dynamic-mine location fall through to the info form
			// instead of the sending form.
			if (Filter == TroopsFilterCategories.ThisUserInOtherSector && _unitId.HasValue && !_isDynamicMine)
			{
                OpenTroopsSendingForm(OwnerId, TargetId, _unitId.Value, _orderId);
                return;
			}

			OpenTroopsInfoForm();
		}

		private void OpenTroopsInfoForm()
		{
            // Categories in GeneralFilterCategories drop the owner filter so the info form shows
            // all owners. The drop-down filter is enabled only for AllFriendly.
            var state = new TroopsInfoContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings
                {
                    OwnerId = TroopsInfoHelper.GeneralFilterCategories.Contains(Filter) ? (long?)null : OwnerId,
                    TargetId = TargetId,
                    UnitId = _unitId,
                    TowerUnitSlotId = SlotId
                },
                Filter = new TroopsFilterHelper.Filter
                {
                    CategoryFilter = Filter,
                    KindIdfilter = TroopsKindId.All
                },
                TurnOnDropDownFilter = Filter == TroopsFilterCategories.AllFriendly,
                OrderId = _orderId,
                DynamicLocationNote = _locationNote
            };

            AppViewModel.Forms.Open(FormType.TroopsInfo, state);
        }

        /// <summary>
        /// The newbie check runs only when the current user owns the troops, the row is a unit row,
        /// and a note exists for the target. In every other case the form opens directly.
        /// </summary>
        protected void OpenTroopsSendingForm(long userId, long targetUserId, long unitId, Assets.Core.Model.Gameplay.Troops.TroopsOrderId orderId)
        {
            var userNote = AppModel.UserNotes[targetUserId];
            if (AppModel.UserId == userId && _itemUsageType == UsageType.UnitInfo && userNote != null)
            {
                TroopsSendingHelper.CheckAndWarnNewbie(userNote, orderId, () => OpenTroopsSendingFormCallback(userId, targetUserId, unitId, orderId));
            }
            else
            {
                OpenTroopsSendingFormCallback(userId, targetUserId, unitId, orderId);
            }

        }

        protected virtual void OpenTroopsSendingFormCallback(long userId, long targetUserId, long unitId, Assets.Core.Model.Gameplay.Troops.TroopsOrderId orderId)
		{
			// The user guard is disposed before the form opens. If the user is not on the map,
			// nothing opens.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (!TroopsSendingHelper.IfUserOnMap(user))
				{
					return;
				}
			}

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new Assets.Mobile.ViewModel.Base.Forms.TroopsSending.TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = userId,
                    TargetId = targetUserId,
                    TowerUnitSlotId = SlotId
                },
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = Filter,
					KindIdfilter = TroopsKindId.All
				},
				OrderId = orderId,
                SelectedSectorTroopsPayload = null,
                SelectedBunkerTroops = null
            });
        }

        /// <summary>
        /// Input for Set: CurrnentUnit and UnitsSlot feed unit rows, TargetId feeds general rows,
        /// and TroopsParameters feeds the general header.
        /// </summary>
        public class Params
		{
			public long TargetId;
			public bool IsFirstInList;
			public bool IsLastInList;
			public bool IsUnclickable;
			public bool HasUnitInOtherSlot;
			public GeneralTroopsParameters TroopsParameters;
			public Unit CurrnentUnit;
			public TroopsFilterCategories Filter;
			public UsageType ItemUsageType;
			public TowerUnitSlot UnitsSlot;
			public Location Location;
            public Action LoadLocations;
            public bool IsNeedTitle;
        }

		/// <summary>
		/// Either collection may be null; Set applies each one that is present.
		/// </summary>
		public class GeneralTroopsParameters
		{
			public TroopsOwnerType Owner;
			public Dictionary<int, long> Troops;
            public IEnumerable<Unit> Units;
        }

        /// <summary>
        /// Set branches only on the first four values. Every value is exposed as a number through
        /// UsageTypeId.
        /// </summary>
        public enum UsageType
		{
			GeneralInfo = 0,
			UnitInfo = 1,
			EmptyUnitInfo = 2,
			WarningMessage = 3,
            FreeUnitSlotAvailable = 4,
            FreeUnitSlotUnavailable = 5,
            NotFreeUnitSlot = 6,
            PaidNotBoughtUnitSlot = 7,
            PaidNotBoughtUnitSlotLocked = 8,
            Single = 9,
            Group = 10,
        }
	}
}
