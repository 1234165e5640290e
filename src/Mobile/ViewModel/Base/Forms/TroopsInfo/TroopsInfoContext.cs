/*
 * A form view model that lists troops filtered by owner category, unit kind and place, and starts
 * send, return, reinforcement, collect and slot-recall actions from that list. On enable it fills
 * the kind drop-down, and fills the owner drop-down only when the state turns it on; both mark the
 * form dirty when an item is picked. Refresh resolves the target location, its note and an
 * optional unit from the filter settings, pushes a combined filter into the embedded troops
 * control, then sets the title and the visibility flags. Every send-style handler goes through
 * Send, which opens the troops sending form with a new state built from this one.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

#pragma warning disable 109

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo
{
    public class TroopsInfoContext : FormContext<TroopsInfoContext.State>
    {
        /// <summary>
        /// Set by the return command's Starting callback and cleared by its Finished callback, so
        /// repeated taps on the recall button are ignored while a command is running.
        /// </summary>
        private bool _returnFromSlotInProgress;
        /// <summary>
        /// Recomputed on every Refresh, with a dynamic note winning over a note, and a note over a
        /// location; OnCollectClick does nothing while it is null.
        /// </summary>
        private long? _locationId;
        public readonly TroopsInfoControlContext TroopsInfo = new TroopsInfoControlContext();
        public readonly DropDownContext OwnerDropDown = new DropDownContext();
        public readonly DropDownContext KindIdDropDown = new DropDownContext();
        public readonly AutoHideContext AutoHide = new AutoHideContext();
        public readonly BoolProperty HeaderVisibility = new BoolProperty();
        public readonly BoolProperty TroopsButtonsVisibility = new BoolProperty();
        public readonly BoolProperty OwnerFilterVisibility = new BoolProperty();
        public readonly BoolProperty IsEmpltySquad = new BoolProperty();
        public readonly BoolProperty ShowRecallTroopsFromSlotButton = new BoolProperty();
        public readonly BoolProperty SendButtonVisibility = new BoolProperty();
        public readonly BoolProperty TroopsInSectorExistance = new BoolProperty();
        public readonly BoolProperty ShowDynamicMinesButtons = new BoolProperty();

        protected override void OnEnabled()
        {
            // The kind filter goes back to index 0 each time the form is enabled, so a kind chosen
            // earlier does not carry over.
            KindIdDropDown.Set(TroopsLocalizationHelper.TypeFilterStr, 0, true, true);
            KindIdDropDown.OnItemSelected += MarkAsDirty;
            // The owner drop-down is set up and subscribed only under this flag, and OnDisabled
            // checks the same flag before it unsubscribes.
            if (!CurrentState.TurnOnDropDownFilter) return;
            // The start index is the stored category cast to int, so the drop-down items must
            // follow the TroopsFilterCategories order; Refresh casts the picked index back the
            // same way.
            OwnerDropDown.Set(TroopsLocalizationHelper.OwnerFilterStr, (int) CurrentState.Filter.CategoryFilter, true,
                true);
            OwnerDropDown.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            KindIdDropDown.OnItemSelected -= MarkAsDirty;
            if (!CurrentState.TurnOnDropDownFilter) return;
            OwnerDropDown.OnItemSelected -= MarkAsDirty;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Unit state changes are the only model event this form registers with the subscriber.
            Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var isUnitFilter = CurrentState.FilterSettings.UnitId;
            GetLocationInfo(user, CurrentState.FilterSettings.TargetId, out var location, out var locationNote);
            var unit = GetUnit(user, CurrentState.FilterSettings, locationNote, location);
            // If the filter names a unit that cannot be found, Refresh stops before anything is
            // set, so the form keeps its previous content.
            if (isUnitFilter.HasValue && unit == null) return;
            _locationId = GetLocationId(locationNote, CurrentState.DynamicLocationNote, location);
            // With the drop-down turned off the category comes from the state; otherwise it is the
            // owner drop-down index read as a TroopsFilterCategories value.
            var troopsFilterCategories = (TroopsFilterCategories) (!CurrentState.TurnOnDropDownFilter
                ? (int) CurrentState.Filter.CategoryFilter
                : OwnerDropDown.Index);
            // The kind filter is mapped from the kind drop-down index by the helper, and the
            // resolved location, which may be null, becomes the emitter reference.
            TroopsInfo.Set(new TroopsInfoControlContext.Data
            {
                FilterSettings = CurrentState.FilterSettings,
                Filter = new TroopsFilterHelper.Filter
                {
                    CategoryFilter = troopsFilterCategories,
                    KindIdfilter = TroopsInfoHelper.GetKindIdFilterIndex(KindIdDropDown.Index)
                },
                OrderId = CurrentState.OrderId,
                EmitterRef = new UserRef<Location>(user, location)
            });
            TitleText.SetLocalizedValue(TroopsLocalizationHelper.GetTroopsInfoTitle(troopsFilterCategories, unit,
                CurrentState.FilterSettings.TargetId, IsDynamicMine(user)));
            SetUiVisibility(user);
            TroopsInSectorExistance.Set(!user.Troops.Get().IsEmpty);
            // Auto-hide is allowed only when the form was opened for a Bunker order.
            AutoHide.AllowToShowAutohide(CurrentState.OrderId == TroopsOrderId.Bunker);
        }

        /// <summary>
        /// Both outputs stay null without a target. A negative target id is folded to its absolute
        /// value, so -42 and 42 look up the same location. The cached location is accepted only if
        /// it has tower data, while the note is looked up whether or not a location was found.
        /// </summary>
        private void GetLocationInfo(UserReadGuard user, long? targetId, out Location location,
            out LocationNote locationNote)
        {
            location = null;
            locationNote = null;
            if (!targetId.HasValue) return;
            var targetIdValue = Math.Abs(targetId.Value);
            if (user.Locations.CachedLocations != null)
                location =
                    user.Locations.CachedLocations.FirstOrDefault(l => l.Id == targetIdValue && l.GameData.TowerData != null);
            locationNote = AppModel.LocationNotes[targetIdValue];
        }

        private static long? GetLocationId(LocationNote locationNote, LocationNote dynamicLocationNote,
            Location location)
        {
            if (dynamicLocationNote != null) return dynamicLocationNote.Id;
            if (locationNote != null) return locationNote.Id;
            if (location != null) return location.Id;
            return null;
        }

        /// <summary>
        /// Returns null when no unit id is set. Otherwise it searches one of three sources in
        /// order: the world units of a tower location when neither owner nor target is the current
        /// user (a null id counts as not the user); the alliance city's units when the owner is
        /// someone else and the note is that city; and in every other case the user's own units.
        /// </summary>
        private static Unit GetUnit(UserReadGuard user, TroopsFilterHelper.FilterSettings data,
            LocationNote locationNote, Location location)
        {
            if (!data.UnitId.HasValue) return null;
            if (location != null && location.GameData.TowerData != null
                && (data.OwnerId != user.Id || data.OwnerId == null)
                && (data.TargetId != user.Id || data.TargetId == null))
                return location.GameData.WorldData.Units.FirstOrDefault(u => u.UnitId == data.UnitId.Value);
            if (data.OwnerId != AppModel.UserId && locationNote != null && locationNote.IsCity
                && user.Alliance.City != null && user.Alliance.City.Id == locationNote.Id)
            {
                var unitsInBunker = user.Alliance.City.GetUnits();
                // The city may hand back no units, in which case the result is null.
                return unitsInBunker?.FirstOrDefault(u => u.UnitId == data.UnitId.Value);
            }
            return user.Units.GetUnit(data.UnitId.Value);
        }

        /// <summary>
        /// A dynamic location note, when present, decides alone; otherwise the location reference
        /// decides; with neither, the result is false.
        /// </summary>
        private bool IsDynamicMine(UserReadGuard user)
        {
            if (CurrentState.DynamicLocationNote != null) return CurrentState.DynamicLocationNote.IsDynamicMine;
            return !CurrentState.LocationRef.IsNull && CurrentState.LocationRef.Get(user).IsDinamicMine;
        }

        /// <summary>
        /// A missing slot id, or one equal to the current user id, is not treated as a slot, so the
        /// result is false. Because &amp;&amp; binds tighter than ||, the alliance lead has rights
        /// even when the permitted members list is null.
        /// </summary>
        private static bool CheckReturnFromEmitterSlotRights(UserReadGuard user, long? slotId)
        {
            var isSlot = slotId.HasValue && slotId.Value != AppModel.UserId;
            if (!isSlot) return false;
            var membersPermittedToReturnTowerTroopsFromSlots =
                user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots;
            var hasRights = membersPermittedToReturnTowerTroopsFromSlots != null &&
                            membersPermittedToReturnTowerTroopsFromSlots.Contains(AppModel.UserId)
                            || user.Alliance.IsAllianceLead;
            return hasRights;
        }

        /// <summary>
        /// The visibility flags use the category stored in the state, not the owner drop-down index
        /// that Refresh uses for the troops control.
        /// </summary>
        private void SetUiVisibility(UserReadGuard user)
        {
            var filter = CurrentState.Filter;
            var data = CurrentState.FilterSettings;
            bool isUserTroop;
            // The troops count as the user's own only when an owner id is set and it equals the
            // current user id.
            isUserTroop = (data.OwnerId == AppModel.UserId) && data.OwnerId != null;
            var checkRights = CheckReturnFromEmitterSlotRights(user,
                data.TowerUnitSlotId != null ? (long?) data.TowerUnitSlotId.Value : null);

            // The recall-from-slot button needs troops that are not the user's own, rights for the
            // slot, and the ally-in-emitter category.
            var emittreSlot = !isUserTroop && checkRights &&
                              filter.CategoryFilter == TroopsFilterCategories.AllyUnitInEmitter;
            // The send button shows for the user's own troops that are either in the bunker
            // category or addressed by a negative target id, such as -5.
            var bunker = isUserTroop && (filter.CategoryFilter == TroopsFilterCategories.ThisUserInBunker 
                || data.TargetId != null && data.TargetId.Value < 0);

            ShowRecallTroopsFromSlotButton.Set(emittreSlot);
            SendButtonVisibility.Set(bunker);

            var checkIfUnitsCanBeChanged =
                TroopsInfoHelper.CheckIfUnitCompoundCanBeChanged(filter.CategoryFilter, data.OwnerId);
            // The troop buttons show when the helper allows the unit set to change; otherwise they
            // follow the recall button.
            TroopsButtonsVisibility.Set(checkIfUnitsCanBeChanged ? true : emittreSlot);

            IsEmpltySquad.Set(TroopsInfoHelper.CheckIsSquadEmpty(user, filter.CategoryFilter, data.TargetId));
            HeaderVisibility.Set(TroopsInfoHelper.GetTroopsInfoHeaderVisibility(filter.CategoryFilter));
            OwnerFilterVisibility.Set(filter.CategoryFilter == TroopsFilterCategories.AllFriendly);
            ShowDynamicMinesButtons.Set(IsDynamicMine(user));
            return;
        }

        /// <summary>
        /// Input of the form. LocationRef and DynamicLocationNote decide whether the target is a
        /// dynamic mine and are passed on to the sending form.
        /// </summary>
        public class State
        {
            public TroopsFilterHelper.FilterSettings FilterSettings;
            public TroopsFilterHelper.Filter Filter;
            public TroopsOrderId OrderId;
            public bool TurnOnDropDownFilter;
            public UserRef<Location> LocationRef;
            public LocationNote DynamicLocationNote;
        }

        /// <summary>
        /// Bunker and Return orders open the sending form directly. Any other order first checks
        /// that the user is on the map and aborts if not, releasing the user guard before the form
        /// opens. The new filter settings carry only owner, target and slot.
        /// </summary>
        private void Send(TroopsFilterCategories filter, TroopsOrderId orderId, long? ownerId, long? targetId,
            int? slotId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Bunker:
                case TroopsOrderId.Return:
                    break;
                default:
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        if (!TroopsSendingHelper.IfUserOnMap(user)) return;
                    }

                    break;
            }

            var forms = AppViewModel.Forms;

            forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings
                {
                    OwnerId = ownerId,
                    TargetId = targetId,
                    TowerUnitSlotId = slotId
                },
                Filter = new TroopsFilterHelper.Filter {CategoryFilter = filter},
                OrderId = orderId,
                MineInfo = new DynamicMineInfo(CurrentState.LocationRef, CurrentState.DynamicLocationNote, orderId)
            });
        }

        /// <summary>
        /// Uses a Return order for the user's bunker category and Reinforcement for every other
        /// category. A missing owner defaults to the current user.
        /// </summary>
        private void ClickSendCallback()
        {
            var orderId = CurrentState.Filter.CategoryFilter == TroopsFilterCategories.ThisUserInBunker
                ? TroopsOrderId.Return
                : TroopsOrderId.Reinforcement;
            var ownerId = !CurrentState.FilterSettings.OwnerId.HasValue
                ? AppModel.UserId
                : CurrentState.FilterSettings.OwnerId;
            Send(TroopsFilterCategories.ThisUserAll, orderId, ownerId, CurrentState.FilterSettings.TargetId,
                CurrentState.FilterSettings.TowerUnitSlotId);
        }

        /// <summary>
        /// Always a Bunker order with no slot, so the on-map check in Send is skipped.
        /// </summary>
        public void SendToBunker()
        {
            Send(TroopsFilterCategories.ThisUserAll, TroopsOrderId.Bunker, CurrentState.FilterSettings.OwnerId,
                CurrentState.FilterSettings.TargetId, null);
        }

        /// <summary>
        /// Reuses the order the form was opened with, so the on-map check applies unless that order
        /// is Bunker or Return.
        /// </summary>
        public void SendToLocation()
        {
            Send(TroopsFilterCategories.ThisUserAll, CurrentState.OrderId, CurrentState.FilterSettings.OwnerId,
                CurrentState.FilterSettings.TargetId, null);
        }

        public void OnReinforcementClick()
        {
            Send(TroopsFilterCategories.ThisUserAll, TroopsOrderId.Reinforcement, CurrentState.FilterSettings.OwnerId,
                CurrentState.FilterSettings.TargetId, null);
        }

        /// <summary>
        /// Without a target nothing happens. A non-negative target is looked up in the user notes
        /// and passes the newbie check, which gets ClickSendCallback to run afterwards. A negative
        /// target, for example -7, skips the check and sends at once.
        /// </summary>
        public void OnClickSend()
        {
            if (!CurrentState.FilterSettings.TargetId.HasValue) return;
            var targetIdValue = CurrentState.FilterSettings.TargetId;
            if (targetIdValue.HasValue && targetIdValue.Value >= 0L)
            {
                TroopsSendingHelper.CheckAndWarnNewbie(AppModel.UserNotes[CurrentState.FilterSettings.TargetId.Value],
                    CurrentState.OrderId, ClickSendCallback);
            }
            else
            {
                ClickSendCallback();
            }
        }

        /// <summary>
        /// When the troops belong to someone else, the return goes to the current user: with owner
        /// 10 and current user 3, the target becomes 3. Otherwise the stored target is kept, and
        /// the stored category is passed on.
        /// </summary>
        public void OnClickReturnFromBunker()
        {
            if (CurrentState == null) return;
            var ownerId = !CurrentState.FilterSettings.OwnerId.HasValue
                ? AppModel.UserId
                : CurrentState.FilterSettings.OwnerId;
            var targetId = ownerId != AppModel.UserId ? AppModel.UserId : CurrentState.FilterSettings.TargetId;
            Send(CurrentState.Filter.CategoryFilter, TroopsOrderId.Return, ownerId, targetId,
                CurrentState.FilterSettings.TowerUnitSlotId);
        }

        /// <summary>
        /// Asks for Ok/Cancel confirmation first, and only Ok starts the return command.
        /// </summary>
        public void ClickReturnAllTroopsFromEmitterSlot()
        {
            if (_returnFromSlotInProgress) return;
            var headerMess = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-returnTroopsFromEmitterSlotConfirmation");
            AppViewModel.Dialogs.OpenMessageBox(
                headerMess, 
                DialogResult.Ok | DialogResult.Cancel, true, result =>
            {
                if (result == DialogResult.Ok) ReturnAllTroopsFromEmitterSlot();
            }, null, null, false, ButtonColor.Red);
        }

        public void OnCollectClick()
        {
            // OnBackClick is passed to the collect helper as its callback.
            if (_locationId != null) LocationsHelper.CollectResourcesFromDynamicMine(_locationId.Value, OnBackClick);
        }

        /// <summary>
        /// Needs both a slot id and a target id; the target is sent as its absolute value. On
        /// success a message box is shown and the form goes back.
        /// </summary>
        private void ReturnAllTroopsFromEmitterSlot()
        {
            if (!CurrentState.FilterSettings.TowerUnitSlotId.HasValue || !CurrentState.FilterSettings.TargetId.HasValue)
                return;
            var returnUnitCmd = new
                ReturnUnitFromTowerSlotCmd(Math.Abs(CurrentState.FilterSettings.TargetId.Value),
                    CurrentState.FilterSettings.TowerUnitSlotId.Value, null, true);
            returnUnitCmd
                .IfStarting(cmd => _returnFromSlotInProgress = true)
                .IfFinished(cmd => _returnFromSlotInProgress = false)
                .IfOk(cmd =>
                {
                    var messText = Localizer.Instance.Localize("forms-emitterInfo-unitsTab-troopsFromEmitterSlotReturned");
                    AppViewModel.Dialogs.OpenMessageBox(messText, DialogResult.Ok, true, null, null, null, false,
                        ButtonColor.Red);
                    OnBackClick();
                })
                .Execute();
        }
    }
}
