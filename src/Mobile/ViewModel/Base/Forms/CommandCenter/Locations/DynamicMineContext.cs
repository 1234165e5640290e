/*
 * A location row for a dynamic mine, fillable from a live `Location` or from a `LocationNote`. Its
 * name and picture come from the static mine type data. Resource counts come from the live
 * location when LocationRef is set, otherwise from the mine note looked up by LocationId. Attack
 * and occupation go through the base DoAction, and troop-sending state is extended with a
 * DynamicMineInfo. OnSendClick recalls this player's troops from the mine after a confirmation.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations
{
    using System.Linq;
    using Core.Model;
    using Core.Model.Common.Localization;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common;
    using Core.Model.Gameplay.Locations;
    using Core.Model.Gameplay.Locations.Mines;
    using Core.Model.Gameplay.Locations.Notes;
    using Core.Model.Gameplay.Map;
    using Core.Model.Gameplay.Static;
    using Core.Model.Gameplay.Static.Data;
    using Core.Model.Gameplay.Troops;
    using Core.Model.Gameplay.Units;
    using Core.Model.Gameplay.Units.Payloads;
    using Core.ViewModel;
    using Core.ViewModel.Common.Misc;
    using Mobile.ViewModel.Base.Forms.TroopsSending;
    using Mobile.ViewModel.Base.Helpers;

    public class DynamicMineContext : LocationItemContext
    {
        /// <summary>
        /// Hands the base a DynamicMineProgressContext as its progress display.
        /// </summary>
        public DynamicMineContext()
            : base(new DynamicMineProgressContext())
        {
        }

        public override void Set(UserReadGuard user, Location location)
        {
            // A null location is ignored, leaving the item's earlier contents in place.
            if (location == null)
                return;
            base.Set(user, location);
            SetName(location.GameData.MineData.TypeId);
        }

        public override void Set(UserReadGuard user, LocationNote locationNote)
        {
            if (locationNote == null)
                return;

            base.Set(user, locationNote);
            // Note-based rows are never marked as wizard targets.
            WizardTarget.Set(false);
            SetName(locationNote.MineInfo.TypeId);
        }

        /// <summary>
        /// `mineInfo` is printed after the slash as the upper figure. If the mine type has no
        /// resource type, it returns before changing the picture or the resources.
        /// </summary>
        protected override void SetResource(int typeId, double mineInfo, double count)
        {
            var mineType = StaticData.Current.MineData.GetMineType(typeId);
            if (!mineType.ResourceType.HasValue)
                return;

            var kind = (int)mineType.Kind;
            // Biochip mines use one picture per level, e.g. level 3 gives the base kind plus 2.
            if (mineType.Kind == MineKindId.Biochips)
                kind += mineType.Level - 1;
            Picture.Set(kind);

            ResourceType.Set((int)mineType.ResourceType.Value);
            var resourceCount = 0.0;
            // A live reference is read under its own read guard; without one, the count comes from
            // the mine note with the same LocationId.
            if (!LocationRef.IsNull)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                    resourceCount = LocationsHelper.GetMineResourcesCount(LocationRef.Get(user));
            }
            else
            {
                resourceCount = LocationsHelper.GetMineResourcesCount(AppModel.LocationNotes.GetMineById(LocationId));
            }
            // The text suffix follows the format, e.g. a `mineInfo` of 5000 gives " / 5000".
            Resources.Set(Core.Model.Gameplay.Common.Resources.FromType(mineType.ResourceType.Value, resourceCount),
                          string.Format(" / {0}", mineInfo));
        }

        protected override void SetInfo(UserReadGuard user, Location location)
        {
            // Info is set only for a live location that has dynamic mine data; otherwise nothing
            // is changed.
            if (location != null && location.GameData.MineData.DynamicMineData != null)
                SetInfo(location.GameData.MineData.TypeId, location.GameData.MineData.DynamicMineData.MiningSpeed);
        }

        protected override TroopsInfo.TroopsInfoContext.State GetTroopsStateToOpen(long id)
        {
            var state = base.GetTroopsStateToOpen(id);
            state.LocationRef = LocationRef;
            state.DynamicLocationNote = AppModel.LocationNotes.GetMineById(LocationId);
            return state;
        }

        protected override TroopsSendingContext.State UpdateParameters(TroopsSendingContext.State state)
        {
            // Gives the troop-sending form both the live reference and the note, together with the
            // order chosen for this send.
            state.MineInfo = new DynamicMineInfo(LocationRef, AppModel.LocationNotes.GetMineById(LocationId), state.OrderId);
            return state;
        }

        protected override string GetOnGoString()
        {
            return "controls-dynamicMineLocationAvatarPrefab-goToMapAlert";
        }

        private void SetName(int typeId)
        {
            // An unknown type gives an empty name instead of failing.
            var mineType = StaticData.Current.MineData.GetMineType(typeId);
            Name.Set(mineType != null ? mineType.TypeName : string.Empty);
        }

        /// <summary>
        /// After a Yes, it acts only for a live location. It takes the first of this player's
        /// troops in another sector whose target is this location and sends them back with a Return
        /// order toward the player's map position.
        /// </summary>
        public void OnSendClick()
        {
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("items-dynamicMine-onSend"),
                DialogResult.Yes | DialogResult.No,
                callback: delegate(DialogResult result)
                {
                    if (result != DialogResult.Yes)
                        return;

                    if (LocationRef.IsNull)
                        return;

                    Unit targetUnit;
                    MapPos position;

                    // The unit and the position are captured inside the guard, so the command is
                    // built after the guard is released.
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        targetUnit = user.Units.GetUnits(UnitFilterTypeId.Troops,
                                                         UnitFilterStateId.InOtherSector,
                                                         UnitFilterOwnerId.ThisUser,
                                                         TroopsOrderId.All)
                            .FirstOrDefault(u => u.TargetLocationId == LocationId);

                        position = user.MapPos;
                    }

                    if (targetUnit == null)
                        return;

                    var troopsPayload = new TroopsPayload
                                            {
                                                Order = TroopsOrderId.Return,
                                                Troops = targetUnit.TroopsPayload.Troops,
                                            };

                    var mapPos = position;
                    // The target id is passed as the negated LocationId.
                    new UnitSendCmd(
                        AppModel.UserId,
                        -LocationId,
                        null,
                        troopsPayload,
                        MapObjectTypeId.UserOrLocation,
                        null,
                        mapPos)
                        .IfOk(
                            cmd =>
                                {
                                    // The ownership flags are cleared only when the command
                                    // reports success.
                                    IsUserOwner.Set(false);
                                    IsOtherUserOwner.Set(false);
                                })
                        .Execute();
                });
        }

        protected override void OnAttack()
        {
            DoAction(TroopsOrderId.Attack);
        }

        public void OnOccupationCallback()
        {
            DoAction(TroopsOrderId.Occupation);
        }
    }
}
