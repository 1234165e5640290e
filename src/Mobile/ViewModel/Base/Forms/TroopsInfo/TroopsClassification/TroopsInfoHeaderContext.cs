/*
 * Fills the header of a troops info view (name, map position, avatar, owner text, owner flag and
 * order index) from filter settings. Set does nothing when there is no target id. For ally
 * categories it describes the owner from the user notes. Otherwise SetHeaderInfo resolves the
 * target by map object type from location notes, user notes or the user's raids, and asks the
 * caller to load locations when a location note is missing. The order index is then taken from the
 * troops' unit when one is found, or else from the order id in the params.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsInfoHeaderContext : SimpleContext
    {
        public struct Params
        {
            public TroopsFilterHelper.FilterSettings TroopsData;
            public TroopsOrderId OrderId;
            public Action LoadLocations;
            public TroopsFilterCategories FilterCategory;
        }

        public readonly StringProperty Name = new StringProperty();

        public readonly StringProperty MapPos = new StringProperty();

        public readonly StringProperty OwnerText = new StringProperty();

        public readonly BoolProperty IsUserOwner = new BoolProperty();

        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

        public readonly IntProperty TroopsOrderIdIndex = new IntProperty();

        /// <summary>
        /// The header branch and the order index are independent: even when a private helper
        /// returns early on a missing note, the order index below is still written.
        /// </summary>
        public void Set(UserReadGuard user, Params data)
        {
            var troopsData = data.TroopsData;
            if (!troopsData.TargetId.HasValue) return;
            if (UnitHelper.IsAllyTroopsCategory(data.FilterCategory))
            {
                SetAllyUnitHeaderInfo(troopsData.OwnerId);
            }
            else
            {
                SetHeaderInfo(user, troopsData.MapObjTypeId, troopsData.TargetId.Value, data.LoadLocations, troopsData.OwnerId);
            }

            // A unit is looked up only when UnitId is present. A found unit's own order index
            // takes precedence over data.OrderId.
            var unit = troopsData.UnitId.HasValue ? user.Units.GetUnit(troopsData.UnitId.Value) : null;
            var orderId = unit == null ? 
                UnitHelper.GetOrderIdIndex(data.OrderId) :
                UnitHelper.GetUnitOrderIdIndex(unit);
            TroopsOrderIdIndex.Set((int)orderId);
        }

        /// <summary>
        /// Resolves the header target by map object type. Any type other than the two cases leaves
        /// name, position and avatar untouched but still writes the owner fields.
        /// </summary>
        private void SetHeaderInfo(UserReadGuard user, MapObjectTypeId mapObjTypeId, long targetId,
            Action loadLocations, long? ownerId)
        {
            switch (mapObjTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    // The sign of targetId selects the source: for example -42 reads
                    // LocationNotes[42], while 42 reads a user note.
                    if (targetId < 0)
                    {
                        var location = AppModel.LocationNotes[Math.Abs(targetId)];
                        if (location == null)
                        {
                            // The location notes are not available yet, so the caller's loader
                            // runs. Returning here skips the owner fields, which keep their
                            // previous values.
                            loadLocations?.Invoke();
                            return;
                        }
                        Name.Set(LocationsHelper.GetLocationName(location));
                        MapPos.Set(GetFormatedMapPosString(location.MapPos));
                        AvatarContext.Set(location);
                    }
                    else
                    {
                        // When the target is the current user and an owner is known, the owner's
                        // note is shown instead. For example, if targetId equals AppModel.UserId
                        // and ownerId is 7, UserNotes[7] is read.
                        var userId = targetId == AppModel.UserId && ownerId.HasValue
                            ? ownerId.Value
                            : targetId;
                        var userNote = AppModel.UserNotes[userId];
                        // A missing user note leaves every header field, including the owner
                        // fields, as it was.
                        if (userNote == null) return;
                        Name.Set(userNote.SectorName);
                        MapPos.Set(GetFormatedMapPosString(userNote.MapPos));
                        AvatarContext.Set(userNote);
                    }
                    break;
                case MapObjectTypeId.RaidLocation:
                    var raidLocation = user.Raids[targetId];
                    if (raidLocation == null) return;
                    Name.Set(raidLocation.Type.Name);
                    MapPos.Set(GetFormatedMapPosString(raidLocation.MapPos));
                    AvatarContext.Set(raidLocation);
                    break;
            }

            // These are reached only after a case has succeeded or no case matched. A null owner
            // gives false and an empty owner text.
            IsUserOwner.Set(ownerId.HasValue && ownerId.Value == AppModel.UserId && ownerId.HasValue);
            OwnerText.Set(!ownerId.HasValue ? 
                string.Empty:
                UnitHelper.GetUnitOwnerText(ownerId.Value));
        }

        /// <summary>
        /// Formats a position as, for example, "x: 3; y: 5" for X=3 and Y=5, with question-mark
        /// placeholders when the position is null.
        /// </summary>
        private static string GetFormatedMapPosString(MapPos mapPos)
        {
            return mapPos != null ? 
                $"x: {mapPos.X}; y: {mapPos.Y}" :
                "x: ??; y: ??";
        }

        /// <summary>
        /// Ally headers describe the commander who owns the troops. Without an owner, the texts are
        /// cleared but the avatar and IsUserOwner keep their previous values. An unknown commander
        /// leaves everything unchanged.
        /// </summary>
        private void SetAllyUnitHeaderInfo(long? ownerId)
        {
            if (!ownerId.HasValue)
            {
                Name.Set(string.Empty);
                OwnerText.Set(string.Empty);
                MapPos.Set(string.Empty);
                return;
            }
            var commander = AppModel.UserNotes[ownerId.Value];
            if (commander == null) return;
            var mapPos = commander.MapPos;
            AvatarContext.Set(commander);

            IsUserOwner.Set(ownerId.Value == AppModel.UserId && ownerId.HasValue);
            Name.Set(commander.SectorName);
            OwnerText.Set(UnitHelper.GetUnitOwnerText(ownerId.Value));

            // This uses the same format and placeholder as GetFormatedMapPosString.
            MapPos.Set(mapPos != null ? string.Format("x: {0}; y: {1}", mapPos.X, mapPos.Y) : "x: ??; y: ??");
        }
    }
}
