/*
 * Sends a unit carrying either troops or trade goods from an owner to a target, as seen by the
 * current user, who may be either side. Validate checks only the Input. PreEdit creates or finds a
 * local unit in _unit and marks it as waiting, and Edit merges the returned Unit into it before
 * updating bunker, support, robbery, stats and known-user state. Undo reverses PreEdit.
 * HandleError reacts to specific fault codes by refreshing notes or map data, then always signals
 * that locations changed.
 */
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Units
{
    public class UnitSendCmd : UserEditCmd<UnitSendCmd.Input, Unit>
    {
        public class Input
        {
            [Json.JsonAttribute("o")]
			public long OwnerUserId;
            [Json.JsonAttribute("t")]
			public long TargetUserId;
            [Json.JsonAttribute("u")]
			public MapObjectTypeId TargetTypeId;
            [Json.JsonAttribute("di")]
			public TradingPayload TradingPayload;
            [Json.JsonAttribute("ti")]
			public TroopsPayload TroopsPayload;
            [Json.JsonAttribute("bt")]
			public Troops.Troops BunkerTroops;
            [Json.JsonAttribute("b")]
			public List<int> BlackMarketItemIds;
			[Json.JsonAttribute("k")]
			public MapPos KnownTargetMapPos;

            [Json.JsonSkipAttribute]
            public bool TargetIsLocation
            {
                // A negative TargetUserId with the UserOrLocation type addresses a location rather
                // than a user.
                get { return TargetTypeId == MapObjectTypeId.UserOrLocation && TargetUserId < 0; }
            }
        }

        private Unit _unit;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UnitSendCmd(long ownerUserId, long targetUserId, TradingPayload tradingPayload, TroopsPayload troopsPayload,
            MapObjectTypeId targetTypeId = MapObjectTypeId.UserOrLocation, Troops.Troops bunkerTroops = null, MapPos knownTargetMapPost = null, List<int> blackMarketItemIds = null)
        {
            EventCategory = EventCategory.Units;

            // Zero ids are only logged; the command is still initialised.
            if (ownerUserId == 0 || targetUserId == 0)
            {
                Log.Error("UnitSendCmd: owner or target is demo user");
            }

            Init("SendUnit", new Input
            {
                OwnerUserId = ownerUserId,
                TargetUserId = targetUserId,
                TargetTypeId = targetTypeId,
                TradingPayload = tradingPayload,
                TroopsPayload = troopsPayload,
                BunkerTroops = bunkerTroops,
                KnownTargetMapPos = knownTargetMapPost,
                BlackMarketItemIds = blackMarketItemIds
            });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Comparing the two null checks throws when both payloads are null or both are set, so
            // exactly one must be present.
            if (input.TroopsPayload == null == (input.TradingPayload == null))
            {
                throw new ClientLogicException("Only troops or trading payloads should be set");
            }

            if (input.TroopsPayload != null)
            {
                // A troops payload may carry no troops of its own if bunker troops are supplied,
                // but at least one of the two must be non-empty.
                if ((input.TroopsPayload.Troops == null || input.TroopsPayload.Troops.IsEmpty) &&
                    (input.BunkerTroops == null || input.BunkerTroops.IsEmpty))
                {
                    throw new ClientLogicException("Troops should be set");
                }
            }
            
            // The user must be owner or target; PreEdit and Undo branch only on these two cases.
            if (input.OwnerUserId != user.Id && input.TargetUserId != user.Id)
            {
                throw new ClientLogicException("The user is not owner and not target user of the unit.");
            }

            if (input.TradingPayload != null)
            {
                if (input.TradingPayload.Resources != null && InvalidResources(input.TradingPayload.Resources))
                {
                    throw new ClientLogicException("Invalid trading unit send requested.");
                }

                // Trading units cannot go to a location (see TargetIsLocation) or to a raid
                // location.
                if (input.TargetIsLocation || input.TargetTypeId == MapObjectTypeId.RaidLocation)
                {
                    throw new ClientLogicException("Could not send trading unit to location or raid location");
                }

                if (input.TradingPayload.DrawingPart != null && !IsDrawingsPayloadValid(input.TradingPayload))
                {
                    throw new ClientLogicException("Drawing is blocked for trading");
                }
            }
            else if (input.TroopsPayload != null)
            {
                // Every troop count in the payload and in the bunker troops must be positive; a
                // zero count is rejected like a negative one.
                if ((input.TroopsPayload.Troops != null && input.TroopsPayload.Troops.CountByType.Any(t => t.Value <= 0)) ||
                    (input.BunkerTroops != null && input.BunkerTroops.CountByType.Any(t => t.Value <= 0)))
                {
                    throw new ClientLogicException("Invalid troops payload.");
                }
                // Rejects an Order value that is not a declared TroopsOrderId member.
                if (!System.Enum.IsDefined(typeof(TroopsOrderId), input.TroopsPayload.Order))
                {
                    throw new ClientLogicException("Invalid troops order");
                }

	            if (input.BunkerTroops != null && (input.TroopsPayload.Order == TroopsOrderId.Bunker || input.TroopsPayload.Order == TroopsOrderId.Return))
	            {
					throw new ClientLogicException("Can not send unit with order Bunker to bunker");
	            }
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            // When the user owns the unit, or owner and target are the same, a new local unit is
            // created and added. When the user is only the target of a user-type send, the owner's
            // unit already in the user's sector is reused. In every other case _unit stays null.
            if (input.OwnerUserId == input.TargetUserId || input.OwnerUserId == user.Id)
            {
                _unit = user.Units.CreateUnit(input.OwnerUserId, input.TargetUserId, input.TargetTypeId);
                _unit.TroopsPayload = input.TroopsPayload;
                _unit.TradingPayload = input.TradingPayload;
                user.Units.Add(_unit);
            }
            else if (input.TargetUserId == user.Id && input.TargetTypeId == MapObjectTypeId.UserOrLocation)
            {
                _unit = user.Units.FindInSectorUnit(input.OwnerUserId, input.TargetUserId);    
            }
            
            if (_unit != null)
            {
                _unit.WaitArrival();
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
        }

        protected override void Edit(UserEditGuard user, Input input, Unit unit)
        {
            // A null result reverts PreEdit's local changes, if there were any, and skips all
            // later updates.
            if (unit == null)
            {
                if(_unit != null)
                    Undo(user, input);
                return;
            }

            // The local unit takes the returned values; the rest of Edit reads the returned unit.
            if (_unit != null)
                _unit.Update(user, unit);

            if (user.Id == unit.OwnerUserId)
            {
                if (unit.StateMovingForward != null)
                {
                    user.Units.Load(unit, input.BunkerTroops);

                    if (unit.TroopsPayload != null && unit.TroopsPayload.HasSupport)
                    {
                        // Each support group comes out of its owner's unit in this user's sector:
                        // equal troops remove the whole sector unit, otherwise only those troops
                        // are subtracted. Groups without a sector unit or troops payload are
                        // skipped.
                        foreach (var support in unit.TroopsPayload.SupportTroops)
                        {
                            var unitInSector = user.Units.FindInSectorUnit(support.OwnerUserId, user.Id);

                            if(unitInSector == null || unitInSector.TroopsPayload == null)
                                continue;

                            if (unitInSector.TroopsPayload.Troops.Equals(support.Troops))
                                user.Units.Remove(unitInSector);
                            else
                                unitInSector.TroopsPayload.Troops.RemoveTroops(support.Troops);
                        }
                    }
                }

                // The counter drops only for a forward-moving Robbery that is not aimed at a raid
                // location and whose target has no occupant unit, keyed by the departure time.
                if (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Robbery && unit.StateMovingForward != null &&
                    unit.TargetTypeId != MapObjectTypeId.RaidLocation && user.Units.FindOccupantUnit(unit.TargetUserId)== null)
                {
                    user.Units.DecRobberyCounter(unit.StateMovingForward.DepartureTime);
                }

                // Only forward-moving reinforcements to a user, not to a location, are counted.
                if (unit.StateMovingForward != null && unit.TroopsPayload != null &&
                    unit.TroopsPayload.Order == TroopsOrderId.Reinforcement &&
                    unit.TargetTypeId == MapObjectTypeId.UserOrLocation && !unit.TargetIsLocation)
                {
                    user.Stats.ReinforcementSent(unit.TroopsPayload.Troops);
                }

                if (unit.TradingPayload != null)
                {
                    user.Stats.CaravanSended();
                }

                // A Bunker-order unit that is already moving back takes its troops out of the
                // bunker unit, which is removed once empty; the next block does the same for the
                // Input's bunker troops.
                if (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker && unit.StateMovingBack != null)
                {
                    var bunkerUnit = user.Units.FindInBunkerUnit();
                    if (bunkerUnit != null)
                    {
                        bunkerUnit.TroopsPayload.Troops.RemoveTroops(unit.TroopsPayload.Troops);
                        if (bunkerUnit.TroopsPayload.Troops.IsEmpty)
                        {
                            user.Units.Remove(bunkerUnit);
                        }
                    }
                }

                if (input.BunkerTroops != null)
                {
                    var bunkerUnit = user.Units.FindInBunkerUnit();
                    if (bunkerUnit != null)
                    {
                        bunkerUnit.TroopsPayload.Troops.RemoveTroops(input.BunkerTroops);
                        if (bunkerUnit.TroopsPayload.Troops.IsEmpty)
                        {
                            user.Units.Remove(bunkerUnit);
                        }
                    }
                }
            }
            else
            {
                // As the target, the user replaces the owner's previous sector unit with the
                // returned unit, which is added only if it still holds troops.
                var ownerUnit = user.Units.FindInSectorUnit(unit.OwnerUserId, unit.TargetUserId);
                if (ownerUnit != null)
                    user.Units.Remove(ownerUnit);

                if (!unit.TroopsPayload.Troops.IsEmpty)
                    user.Units.Add(unit);
            }

            user.KnownUsers.UpdateOnUnitSent(user, unit);
            user.Units.Sent(unit);
            user.Effect.Sent(unit);
            
            // Prefers the local unit created or found in PreEdit, otherwise the returned unit.
            AppModel.LocalNotifications.ScheduleUnit(_unit ?? unit);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Mirrors PreEdit's branches: a created unit is removed and the last unit id
            // decremented, while a reused sector unit returns to staying in the sector.
            if (input.OwnerUserId == input.TargetUserId || input.OwnerUserId == user.Id)
            {
                user.Units.DecrementLastUnitId();
                user.Units.Remove(_unit);
            }
            else if (_unit != null && input.TargetUserId == user.Id && input.TargetTypeId == MapObjectTypeId.UserOrLocation)
            {
                _unit.StayInSector();
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
            return false;
        }

        protected override void HandleError(FaultDto faultDto)
        {
            // Each listed code triggers its own cleanup keyed by _unit's target; the
            // locations-changed signal and base handling run for every fault.
            if (faultDto.Code == 9006)
            {
                AppModel.LocationNotes.FinalizeLocation(_unit.TargetLocationId);
            }

            if (faultDto.Code == 9008 ||
                faultDto.Code == 9011)
            {
                AppModel.LocationNotes.RemoveDynamicMineOccupant(_unit.TargetLocationId, AppModel.ServerTime.UtcNow);
            }

            if (faultDto.Code == 9005)
            {
                var note = AppModel.LocationNotes[_unit.TargetLocationId];
                if (note != null && note.MapPos != null)
                {
                    AppModel.Map.RemoveAppropriateMapBlock(note.MapPos, MapCacheTypeId.Map);
                }
            }

            if (faultDto.Code == 1511)
            {
                // Reloads notes for either the target location or the target user, never both.
                var userIds = _unit.TargetIsLocation ? null : new List<long> { _unit.TargetUserId };
                var locationIds = _unit.TargetIsLocation ? new List<long>{ _unit.TargetLocationId }: null;

                LoadNotes(userIds, locationIds);
            }

            using (var readUser = AppModel.ReadUserOrUseCurrent())
            {
                readUser.Locations.LocationsChanged.Enqueue();
            }

            base.HandleError(faultDto);
        }

        private void LoadNotes(List<long> userIds, List<long> locationIds)
        {
            var cmd = new GetNotesCmd(userIds, null, locationIds, false, true, true);
            cmd.Execute();
        }

        public bool InvalidResources(Resources res)
        {
            // Invalid when any amount is negative, the capacity differs from GetAny by more than
            // double.Epsilon, the capacity exceeds MaxCaravanCapacity, or Money is negative.
            var capacity = res.Capacity();
            return res.IsNegative()
                   || System.Math.Abs(capacity - res.GetAny()) > double.Epsilon
                   || capacity > StaticData.Current.MaxCaravanCapacity || res.Money < 0.0;
        }

        public bool IsDrawingsPayloadValid(TradingPayload payload)
        {
            // Tradable only when the type and its drawing info exist and IsBlockedForTrade is
            // unset or false.
            Common.SceneObjectTypes.SceneObjectType drawingInfo = StaticData.GetObjectType(payload.DrawingPart.TypeId);
            return drawingInfo != null && drawingInfo.DrawingInfo != null && (!drawingInfo.DrawingInfo.IsBlockedForTrade.HasValue || !drawingInfo.DrawingInfo.IsBlockedForTrade.Value);
        }

    }
}
