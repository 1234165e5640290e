/*
 * Drives one map marker for a moving unit, either a troop march or a trading caravan, travelling
 * between two map points. Set records the unit id and the map key, then resubscribes so that state
 * changes of that unit trigger a refresh. Each OnRefresh looks the unit up by map key and rebuilds
 * the static route data (endpoints, names, unit type, troops, texts) only when _isInit asks for it
 * or the positions no longer match. Whenever the unit is found, it then updates the dynamic state,
 * progress, avatar and action type. The _isInit flag is shared by Set, OnRefresh, SetFrom and
 * SetTo, so a missing user note defers the rebuild to a later refresh.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map {
    public class GlobalMapUnitContext : BaseGlobalMapUnitContext {

        /// <summary>
        /// Set when the static route state must be rebuilt on the next OnRefresh. It is cleared
        /// just before a rebuild and set again by SetFrom or SetTo when a user note is missing.
        /// </summary>
        private bool _isInit;
        /// <summary>
        /// The unit found by the last OnRefresh, reset when no unit matches Key;
        /// GetProgressLeftTime reads through it.
        /// </summary>
        private UserRef<Unit> _unitRef = new UserRef<Unit>();

        protected override void Subscribe(UserReadGuard user) {
            base.Subscribe(user);

            // The filter compares against the current UnitId, which is why Set resubscribes after
            // changing it.
            Subscriber.Enable(user.Units.OnUnitStateChanged, u => u.UnitId == UnitId);
        }

        public override void Set(Unit unit) {
            _isInit = true;

            UnitId = unit.UnitId;
            // The map key combines unit id, owner and target; OnRefresh finds the unit again by
            // comparing each unit's GetMapId with it.
            Key = new MapId(new UnitNoteId(unit.UnitId, unit.OwnerUserId, unit.TargetUserId));
            MarkAsDirtyAndResubscribe();
        }

        protected override TimeSpan GetProgressLeftTime(UserReadGuard user) {
            // Returns a zero span when the last refresh found no unit or the unit has no LeftTime.
            if (_unitRef.IsNull) return new TimeSpan();

            var unit = _unitRef.Get(user);

            return unit.LeftTime ?? new TimeSpan();
        }

        protected override void OnRefresh(UserReadGuard user) {
            var unit = user.Units.Get().FirstOrDefault(u => u.GetMapId() == Key);
            // When no unit matches, the reference is cleared and all previously shown state is
            // left as it was.
            if (unit == null) {
                _unitRef.Reset();
                return;
            }
            _unitRef.Set(user, unit);

            // A rebuild is forced when no static state exists or OtherUserNote is null. With
            // _isInit not already set, it is also forced when the current user's position is
            // neither endpoint, or the other user's note position is neither endpoint. Since &&
            // binds tighter than ||, the _isInit test only guards the position checks.
            if (CurrentStaticState.Value == null || OtherUserNote == null || !_isInit &&
                (!(user.MapPos == CurrentStaticState.Value.FromMapPos || user.MapPos == CurrentStaticState.Value.ToMapPos) ||
                 !(OtherUserNote.MapPos == CurrentStaticState.Value.ToMapPos || OtherUserNote.MapPos == CurrentStaticState.Value.FromMapPos))) {
                _isInit = true;
            }

            if (_isInit) {
                // Cleared before the rebuild because SetFrom and SetTo may set it back to true to
                // retry on the next refresh.
                _isInit = false;

                SetTargetTypeId(unit.TargetTypeId);
                SetStaticState(user, unit);
            }

            // The first flag is true while the unit has no moving-back state and the second while
            // it has one, so exactly one of them is true.
            SetDynamicState(unit.StateMovingBack == null, unit.StateMovingBack != null);
            SetProgressStartData(unit);

            SetAvatar(unit.OwnerUserId);

            if (CurrentStaticState.Value != null) {
                // Only a troop payload with the Attack order is flagged; Robbery also maps to
                // UnitType.Robbery but is not flagged here. Skipped when no static state has been
                // built.
                SetActionType(unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Attack, CurrentStaticState.Value.UnitType);
            }
        }


        #region Set static state

        /// <summary>
        /// Target data is filled first because SetFrom and SetTo switch on TargetType. SetUnitType
        /// runs before SetTroops and SetText because they read UnitType. The state is stored even
        /// when SetFrom or SetTo returned early with _isInit set, so the next refresh replaces it.
        /// </summary>
        private void SetStaticState(UserReadGuard user, Unit unit) {
            var staticState = new UnitStaticState { IsShowLine = true };

            SetTargetTypeData(user, unit, staticState);
            SetFrom(user, unit.OwnerUserId, staticState);
            SetTo(user, staticState.TargetType, staticState);
            SetUnitType(unit, staticState);

            var isReinforcement = staticState.UnitType == UnitType.Reinforcement;
            var isMyTarget = staticState.TargetType == MapTargetType.You;
            SetTroops(unit, staticState, isReinforcement);
            SetText(unit.TradingPayload == null, isMyTarget, isReinforcement);
            // Overrides the true that SetUnitType sets for troop units: the button is hidden for
            // units aimed at this user and for any unit with a trading payload.
            ShowTroopsButton.Set(!isMyTarget && unit.TradingPayload == null);

            CurrentStaticState.Set(staticState);
        }

        private static void SetTroops(Unit unit, UnitStaticState staticState, bool isReinforcement) {
            // Troops are not copied for units aimed at this user unless they are reinforcements,
            // nor for caravans. Every other UnitType comes from a non-null TroopsPayload, since
            // SetUnitType throws when both payloads are null.
            if (staticState.TargetType == MapTargetType.You && !isReinforcement) return;
            if (staticState.UnitType == UnitType.Caravan) return;

            staticState.Troops = unit.TroopsPayload.Troops;
        }

        private void SetUnitType(Unit unit, UnitStaticState staticState) {
            // TroopsPayload is checked first, so a unit carrying both payloads counts as a troop
            // unit.
            if (unit.TroopsPayload != null) {
                staticState.TroopsOrderId = unit.TroopsPayload.Order;
                ShowTroopsButton.Set(true);

                // Unknown orders throw, so a new TroopsOrderId value needs a case here.
                // Occupations, and returns from a dynamic mine, show as Harvester.
                switch (unit.TroopsPayload.Order) {
                    case TroopsOrderId.Attack:
                    case TroopsOrderId.Robbery:
                        staticState.UnitType = UnitType.Robbery;
                        break;
                    case TroopsOrderId.Occupation:
                        staticState.UnitType = UnitType.Harvester;
                        break;
                    case TroopsOrderId.Intelligence:
                        staticState.UnitType = UnitType.Intelligence;
                        break;
                    case TroopsOrderId.Reinforcement:
                        staticState.UnitType = UnitType.Reinforcement;
                        break;
                    case TroopsOrderId.Return:
                        staticState.UnitType = IsHarvester(unit) ? UnitType.Harvester : UnitType.Return;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            } else if (unit.TradingPayload != null) {
                staticState.UnitType = UnitType.Caravan;
            } else {
                throw new InvalidOperationException("TradingPayload == null and TroopsPayload == null. Wrong unit");
            }
        }

        private void SetTargetTypeData(UserReadGuard user, Unit unit, UnitStaticState staticState) {
            // For raid targets, TargetUserId holds the raid location id. When no raid location
            // matches, RaidLocation is null and the raid flags stay false; SetTo then throws
            // through GetRaidLocationMapPos.
            if (unit.TargetTypeId == MapObjectTypeId.RaidLocation) {
                staticState.TargetType = MapTargetType.RaidLocation;
                var targetUserId = unit.TargetUserId;
                RaidLocation = user.Raids.Locations.FirstOrDefault(r => r.Id == targetUserId);

                if (RaidLocation != null) {
                    staticState.IsDefensiveRaidLocation = RaidLocation.KindId == RaidLocationKindId.Defensive;
                    staticState.RaidLocationTypeId = RaidLocation.TypeId;
                    staticState.IsAttacking = RaidLocation.KindId == RaidLocationKindId.Attacking;
                    staticState.IsStoryMission = RaidLocation.StoryInfo != null;
                }
            } else if (unit.TargetIsLocation) {
                // Location ids are stored negated in TargetUserId, and SetTo negates Location.Id
                // back into TargetId. For example, a TargetUserId of -42 reads note 42 and yields
                // TargetId -42.
                Location = AppModel.LocationNotes[-unit.TargetUserId];
                if (Location.IsMine) {
                    staticState.TargetType = MapTargetType.Location;
                    staticState.MineKindId = StaticData.Current.MineData.GetMineType(Location.MineInfo.TypeId).Kind;
                } else if (Location.IsTower) {
                    staticState.TargetType = MapTargetType.Tower;
                } else if (Location.IsCity) {
                    staticState.TargetType = MapTargetType.AllianceCity;
                } else {
                    // In this case TargetType keeps its default value.
                    Log.Error("Location isn't tower and isn't location - wtf, man?");
                }
            } else if (unit.TargetUserId == user.Id) {
                staticState.TargetType = MapTargetType.You;
            } else {
                staticState.TargetType = MapTargetType.OtherUser;
                // The note may be null; SetTo then sets _isInit so the rebuild is retried.
                OtherUserNote = AppModel.UserNotes[unit.TargetUserId];
            }
        }
        /// <summary>
        /// Fills the destination point, name and TargetId from the object that SetTargetTypeData
        /// stored for this target type; unknown target types throw.
        /// </summary>
        protected void SetTo(UserReadGuard user, MapTargetType targetType, UnitStaticState staticState) {
            switch (targetType) {
                case MapTargetType.Location:
                case MapTargetType.Tower:
                case MapTargetType.AllianceCity:
                    // GetLocationMapPos throws with a message if Location is null, before
                    // Location.Name is read.
                    staticState.ToMapPos = GetLocationMapPos(Location);
                    staticState.ToName = Location.Name;
                    TargetId = -Location.Id;
                    break;
                case MapTargetType.RaidLocation:
                    staticState.ToMapPos = GetRaidLocationMapPos(RaidLocation);
                    staticState.ToName = RaidLocation.Type.Name;
                    TargetId = RaidLocation.Id;
                    break;
                case MapTargetType.OtherUser:
                    // The target's note is not available, so the target stays empty and _isInit
                    // requests a rebuild on the next refresh.
                    if (OtherUserNote == null) {
                        _isInit = true;
                        return;
                    }

                    staticState.ToMapPos = GetOtherUserMapPos(OtherUserNote);
                    staticState.ToName = OtherUserNote.SectorName;
                    TargetId = OtherUserNote.Id;
                    break;
                case MapTargetType.You:
                    staticState.ToMapPos = GetUserMapPos(user);
                    staticState.ToName = user.Sector.Name;
                    TargetId = user.Id;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For every target except this user, the origin is the current user's own sector. For
        /// units aimed at this user, the origin is the owner's sector taken from the owner's note.
        /// </summary>
        private void SetFrom(UserReadGuard user, long ownerUserId, UnitStaticState staticState) {
            switch (staticState.TargetType) {
                case MapTargetType.Location:
                case MapTargetType.RaidLocation:
                case MapTargetType.Tower:
                case MapTargetType.OtherUser:
                case MapTargetType.AllianceCity:
                    staticState.FromMapPos = GetUserMapPos(user);
                    staticState.FromName = user.Sector.Name;
                    OwnerUserId = user.Id;
                    break;
                case MapTargetType.You:
                    var ownerUserNote = AppModel.UserNotes[ownerUserId];
                    // A missing owner note leaves the origin unset and asks for a rebuild on the
                    // next refresh.
                    if (ownerUserNote == null) {
                        _isInit = true;
                        return;
                    }

                    staticState.FromMapPos = GetOtherUserMapPos(ownerUserNote);
                    staticState.FromName = ownerUserNote.SectorName;
                    OwnerUserId = ownerUserNote.Id;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static MapPosStruct GetLocationMapPos(LocationNote location) {
            if (location == null) throw new NullReferenceException("Location not found");

            return new MapPosStruct(location.MapPos);
        }
        private static MapPosStruct GetRaidLocationMapPos(RaidLocation raidLocation) {
            if (raidLocation == null) throw new NullReferenceException("RaidLocation not found");

            return new MapPosStruct(raidLocation.MapPos);
        }
        /// <summary>
        /// True only for a location target whose mine note, looked up by TargetLocationId, exists
        /// and is a dynamic mine.
        /// </summary>
        private static bool IsHarvester(Unit unit) {
            if (!unit.TargetIsLocation) return false;

            var targetLocation = AppModel.LocationNotes.GetMineById(unit.TargetLocationId);

            return targetLocation != null && targetLocation.IsDynamicMine;
        }

        #endregion

        #region Progress

        private void SetProgressStartData(Unit unit) {
            // Progress is seeded only when both values are known. For example, 90 seconds left at
            // 0.25 progress passes (90f, 0.25f).
            if (unit.LeftTime == null || unit.ProgressNormalized == null) return;

            SetProgressStartData((float)unit.LeftTime.Value.TotalSeconds, unit.ProgressNormalized.Value);
        }

        #endregion
    }
}
